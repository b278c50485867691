/*
 * A MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Veldador.Debugage
{
    public class MinigameDebugage : MonoBehaviour
    {
    }
}
