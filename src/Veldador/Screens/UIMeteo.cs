/*
 * Shows one scenario row: its title and a weather icon chosen from the scenario's average score by
 * two thresholds. Hovering swaps the icon for a Play button that runs the scenario, and leaving
 * swaps them back. Items are filled through SetValues.
 */
using Veldador.Modele;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Veldador.Screens 
{ 
    public class UIMeteo : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI Name;
        [SerializeField] private Button Play;
        [SerializeField] private Image Weather;

        [Header("Thresholds Values")]
        [SerializeField] private float BadValue;
        [SerializeField] private float AverageValue;

        [Header("Thresholds Icons")]
        [SerializeField] private Sprite BadIcon;
        [SerializeField] private Sprite AverageIcon;
        [SerializeField] private Sprite GoodIcon;

    
        private void Awake()
        {
            Weather.preserveAspect = true;
            // Starts in the non-hovered state: icon shown, Play hidden.
            OnPointerExit(null);
        }

        public void SetValues(string scenarioId, float average)
        {
            Name.text = Scenario.Scenarios[scenarioId].Title;

            // Removing earlier listeners keeps a reused item from running a previous scenario as
            // well.
            Play.onClick.RemoveAllListeners();
            Play.onClick.AddListener(() => Runner.ScenarioRunner.Run(scenarioId));

            // Below BadValue is bad, below AverageValue is average, anything else is good.
            // Example: thresholds 0.3 and 0.7 with an average of 0.5 pick AverageIcon.
            if(average < BadValue)
            {
                Weather.sprite = BadIcon;
            }
            else if(average < AverageValue)
            {
                Weather.sprite = AverageIcon;
            }
            else
            {
                Weather.sprite = GoodIcon;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Play.gameObject.SetActive(true);
            Weather.gameObject.SetActive(false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Play.gameObject.SetActive(false);
            Weather.gameObject.SetActive(true);
        }
    }
};
