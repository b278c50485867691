/*
 * Makes its scene the active scene on start and sets MarinController.Floor to -2.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Veldador.Places
{
    public class StairsController : MonoBehaviour
    {
        protected void Start()
        {
            SceneManager.SetActiveScene(gameObject.scene);
            IXMETEC.Places.MarinController.Floor = -2;
        }
    }
}
