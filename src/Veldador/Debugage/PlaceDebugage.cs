/*
 * Builds a debug place menu. The main button shows or hides the list, and two more buttons toggle
 * their own sub-lists. Each non-null entry in Places sends the game to one PlaceManager.PlaceName
 * when clicked.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Veldador.Debugage
{
    public class PlaceDebugage : MonoBehaviour
    {
        [SerializeField] Button MainButton;
        [SerializeField] GameObject PlacesList;

        [SerializeField]
        Button Marin;

        [SerializeField]
        GameObject MarinPlaces;

        [SerializeField]
        Button Alizee;

        [SerializeField]
        GameObject AlizeePlaces;

        [SerializeField]
        UI.LabeledButton[] Places;

        private void Awake()
        {
            MainButton.onClick.AddListener(() =>
            {
                PlacesList.SetActive(!PlacesList.activeSelf);
            });

            // Buttons map to names offset by two: Places[0] goes to the third declared name,
            // Places[1] to the fourth, and so on. For example, with 6 names and 10 buttons the
            // loop stops after i = 3.
            string[] placesEnumNames = System.Enum.GetNames(typeof(PlaceManager.PlaceName));
            // Stops at whichever ends first, the places from Outdoor on or the buttons.
            for(int i = 0; i + 2 < placesEnumNames.Length && i < Places.Length; i++)
            {
                // A null slot is skipped but still uses up its place index.
                if (Places[i] == null) continue;
                // Copied into a per-iteration local so each lambda keeps its own place rather than
                // the loop variable.
                PlaceManager.PlaceName place = (PlaceManager.PlaceName)(i + 2);
                Places[i].AddListener(() =>
                {
                    PlaceManager.GoToPlace(place, false);
                });
            }

            Marin.onClick.AddListener(() =>
            {
                MarinPlaces.SetActive(!MarinPlaces.activeSelf);
            });

            Alizee.onClick.AddListener(() =>
            {
                AlizeePlaces.SetActive(!AlizeePlaces.activeSelf);
            });
        }
    }
}
