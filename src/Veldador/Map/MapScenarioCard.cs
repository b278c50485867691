/*
 * Displays one scenario as a card in the map selector. SetScenario fills in the title and the
 * optional description and shows the select button, and clicking that button starts the scenario
 * by its id and hides the selector.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Veldador.Map
{
    public class MapScenarioCard : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Title = null;
        [SerializeField] private TextMeshProUGUI Description = null;
        [SerializeField] private Button Button = null;
        private GameObject ButtonContainer;

        private Veldador.Modele.Scenario ScenarioData = null;

        private void Awake()
        {
            // The button's parent is the object that ShowButton and SetScenario toggle, so the
            // whole button area hides, not only the button.
            ButtonContainer = Button.transform.parent.gameObject;
            Button.onClick.AddListener(SelectScenario);
        }

        public void SetScenario(Veldador.Modele.Scenario scenario)
        {
            gameObject.SetActive(true);
            ScenarioData = scenario;
            Title.text = scenario.Title;
            if (string.IsNullOrEmpty(scenario.Description))
                Description.gameObject.SetActive(false);
            else
            {
                Description.gameObject.SetActive(true);
                Description.text = scenario.Description;
            }
            ButtonContainer.gameObject.SetActive(true);
        }

        /// <summary>
        /// ScenarioData is set only by SetScenario, so a card must be filled before its button can
        /// be clicked.
        /// </summary>
        private void SelectScenario()
        {
            Veldador.Runner.ScenarioRunner.Run(ScenarioData.id);
            MapSelector.Hide();
        }

        public void ShowButton(bool enabled)
        {
            ButtonContainer.SetActive(enabled);
        }

        public void Show(bool enabled)
        {
            gameObject.SetActive(enabled);
        }
    }
}
