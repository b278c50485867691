/*
 * Shows its GameObject only while PlaceManager.CurrentPlace equals the serialized PlaceName, and
 * checks again on each ChangePlace event.
 */
using UnityEngine;

namespace Veldador.Places
{
    public class PlaceObject : MonoBehaviour
    {
        [SerializeField] PlaceManager.PlaceName PlaceName;

        void Awake()
        {
            // Because this subscribes in Awake, it keeps reacting after the object is deactivated.
            // OnDestroy removes it from the static event.
            PlaceManager.ChangePlace += Activate;
        }

        void Activate()
        {
            gameObject.SetActive(PlaceManager.CurrentPlace == PlaceName);
        }

        void OnDestroy()
        {
            PlaceManager.ChangePlace -= Activate;
        }
    }
}
