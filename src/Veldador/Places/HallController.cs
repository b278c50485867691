/*
 * Makes its scene active on start and sends a spawn signal chosen by PlaceManager.PreviousPlace.
 * Arrivals from either stairs place send "Hall_StairsSpawn", and the other four listed places send
 * "Hall_EnterSpawn". Entering its trigger sets MarinController.Floor to 0.
 */
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Veldador.Places
{
    public class HallController : MonoBehaviour
    {
        protected void Start()
        {
            SceneManager.SetActiveScene(gameObject.scene);

            // A previous place matching no case sends no signal.
            switch (PlaceManager.PreviousPlace)
            {
                case PlaceManager.PlaceName.Marin_Stairs:
                case PlaceManager.PlaceName.Alizee_Stairs:
                    SignalManager.SendSignal("Hall_StairsSpawn");
                    break;
                case PlaceManager.PlaceName.Outdoor:
                case PlaceManager.PlaceName.Loge:
                case PlaceManager.PlaceName.HomeDesk:
                case PlaceManager.PlaceName.Alizee_Appart:
                    SignalManager.SendSignal("Hall_EnterSpawn");
                    break;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            IXMETEC.Places.MarinController.Floor = 0;
        }
    }
}
