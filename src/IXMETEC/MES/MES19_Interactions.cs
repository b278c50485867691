/*
 * Empty component with no fields or methods of its own.
 */
using UnityEngine;

namespace IXMETEC.MES
{
	public class MES19_Interactions : MonoBehaviour
	{
	}
}
