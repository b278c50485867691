/*
 * Provides debug controls for the running scenario: stop, next node, and a panel with one button
 * per Node.Type that toggles whether the runner skips nodes of that type. It shows itself at Awake
 * and on each scenario start, and hides on each scenario end. Ctrl/Cmd+Shift+N also advances one
 * node.
 */
using Veldador.Modele;
using Veldador.Runner;
using Veldador.Tools;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Veldador.Debugage
{
    public class ScenarioDebugage : MonoBehaviour
    {
        [SerializeField] Button StopButton;
        [SerializeField] Button NextButton;
        [SerializeField] Button VideoSpeedButton;
        [Header("Node Skipper")]
        [SerializeField] Button SkipNodeButton;
        [SerializeField] GameObject NodeSkipper;
        [SerializeField] UI.LabeledButton SkipNodeButtonTemplate;
        [SerializeField] Color DisabledNodeColor;
        [SerializeField] Color EnabledNodeColor;

        void Awake()
        {
            StopButton.onClick.AddListener(() =>
            {
                ScenarioRunner.ForceEnd();
            });

            NextButton.onClick.AddListener(ScenarioRunner.ForceNextNode);

            SkipNodeButton.onClick.AddListener(() =>
            {
                NodeSkipper.SetActive(!NodeSkipper.activeSelf);
            });
            string[] nodeTypeNames = System.Enum.GetNames(typeof(Node.Type));
            // The template is cloned once per Node.Type name. The clone index is cast back to
            // Node.Type, which matches the name only when the enum values count 0, 1, 2… in
            // declared order.
            Utilities.InstantiateFromTemplate<UI.LabeledButton>(SkipNodeButtonTemplate, nodeTypeNames.Length, (index, button) =>
            {
                button.AddListener(() =>
                {
                    // ToggleNodeSkipper returns the new state. True means the type is now skipped,
                    // and the button turns DisabledNodeColor.
                    button.SetColor(ScenarioRunner.ToggleNodeSkipper((Node.Type)index) ? DisabledNodeColor : EnabledNodeColor);
                });
                button.Label = nodeTypeNames[index];
                // The starting colour comes from the runner's current skip state, so skips set
                // earlier are shown correctly.
                button.SetColor(ScenarioRunner.IsNodeSkipped((Node.Type)index) ? DisabledNodeColor : EnabledNodeColor);
                button.gameObject.SetActive(true);
            });

            // The scenario name passed by both events is ignored.
            Runner.ScenarioRunner.ScenarioEnding += (string _) => Hide();
            Runner.ScenarioRunner.ScenarioStarting += (string _) => Show();
            Show();
        }
        void Update()
        {
            // Hide deactivates this object, which stops Update, so this shortcut only works while
            // the panel is shown.
            if(InputKeys.Shift && InputKeys.ControlOrCommand && Input.GetKeyDown(KeyCode.N))
            {
                Runner.ScenarioRunner.ForceNextNode();
            }
        }

        void Show()
        {
            gameObject.SetActive(true);

        }

        void Hide()
        {
            gameObject.SetActive(false);

        }
    }
}
