/*
 * Runs a debug panel that lasts across scene loads. Awake keeps the first manager, destroys any
 * later copy and starts with the panel hidden. Show and Hide switch the main panel, enable
 * PlayerDebugage only while the panel is visible, and raise StateChanged. Shift+Ctrl/Cmd shortcuts
 * restart or force-end the scenario at any time. While the panel is on, the same modifiers with 1,
 * 2 or 4 fire the selector, signal and clear-log buttons. Clearing logs asks for confirmation,
 * reports the count and restarts the course, while the demo reset button clears with no dialog.
 */
using System;
using UnityEngine;

using Veldador.Modele;
using Veldador.Runner;
using Veldador.Tools;
using IXMETEC.Tools;
using UnityEngine.UI;
using IXMETEC.UI.Toaster;

namespace Veldador.Debugage
{
    public class DebugageManager : MonoBehaviour
    {
        /// <summary>
        /// The single live manager. The static Show, Hide and Toggle dereference it, so they need
        /// Awake to have run first.
        /// </summary>
        static DebugageManager Instance;

        /// <summary>
        /// Raised by Show and Hide after the main panel is switched and before PlayerDebugage is
        /// enabled or disabled.
        /// </summary>
        public static event Action StateChanged;

        
        
        [SerializeField] PlayerDebugage PlayerDebugage;
        [SerializeField] GameObject MainPanel;

        [Header("Selector")]
        [SerializeField] Button ToggleSelector;
        [SerializeField] ScenarioNGameSelector Selector;

        [Header("Signal")]
        [SerializeField] Button SendSignal;
        [SerializeField] GameObject Signal;
        [Space]
        [SerializeField] Button ClearLogs;
        [Header("Demo")]
        [SerializeField] Button DemoReset;

        public static bool IsOn
        {
            get
            {
                // Returns false when no manager exists, so it can be queried before Awake.
                return Instance != null && Instance.MainPanel.activeSelf ;
            }
        }


        public void Awake()
        {
            // Any later copy destroys its own object and returns before adding listeners, so the
            // first manager keeps its state.
            if (Instance != null)
            {
                Destroy(this.gameObject);
                return;
            }
            DontDestroyOnLoad(this.gameObject);
            Instance = this;
            DemoReset.onClick.AddListener(ClearLogsForDemo);
            // Outside the demo build, this is what keeps the button hidden, because Hide only ever
            // turns it on.
            DemoReset.gameObject.SetActive(Web.Authentication.IsDemoVersion);
            // Hide goes through Instance, so it must come after the assignment above.
            Hide();
        }

        void Start()
        {
            ClearLogs.onClick.AddListener(ClearLogsConfirmation);
            ToggleSelector.onClick.AddListener(()=> 
            {
                Selector.Show(true);
            });
            SendSignal.onClick.AddListener(() =>
            {
                Signal.SetActive(!Signal.activeSelf);
            });
        }

        // Update is called once per frame
        void Update()
        {
            // Each action returns right after it fires, so one frame triggers at most one
            // shortcut. R and F work with the panel hidden, but the digit shortcuts need IsOn.
            if (InputKeys.Shift)
            {
                if (InputKeys.ControlOrCommand)
                {
                    if (Input.GetKeyDown(KeyCode.R))
                    {
                        ScenarioRunner.Restart();
                        return;
                    }

                    if (Input.GetKeyDown(KeyCode.F))
                    {
                        ScenarioRunner.ForceEnd();
                        return;
                    }

                    if (IsOn)
                    {
                        // The digit checks use held keys, not key-down, while both modifiers are
                        // held.
                        if (Input.GetKey(KeyCode.Alpha1))
                        {
                            ToggleSelector.onClick.Invoke();
                            return;
                        }
                        if (Input.GetKey(KeyCode.Alpha2))
                        {
                            SendSignal.onClick.Invoke();
                            return;
                        }
                        if (Input.GetKey(KeyCode.Alpha4))
                        {
                            ClearLogs.onClick.Invoke();
                        }
                    }
                }
            }
        }

        void ClearLogsConfirmation()
        {
            // The second choice (index 1) hides the dialog, clears the user logs and passes the
            // resolved count to ClearLogsDone. The first choice only hides the dialog.
            Proposal.Display("Supprimer l'historique", "Souhaitez-vous supprimer tout votre historique (tous vos parcours seront remis à zéro)", new string[] { "Non", "Oui" },
                        new Action<Proposal>[] { (p) => { p.Hide(); }, (p) => { p.Hide(); Modele.Log.ClearUserLogs().Then(ClearLogsDone); } }, 4);
        }

        void ClearLogsDone(int count)
        {
            // count is the value ClearUserLogs resolved with. Continuing closes the dialog and
            // restarts the course runner.
            Proposal.Display("Supprimer l'historique", "Votre historique a bien été supprimée ("+ count + " suppression(s))", new string[] { "Continuer" },
                        new Action<Proposal>[] { (p) => { p.Hide(); Runner.CourseRunner.Restart(); } }, 4);
        }

        void ClearLogsForDemo()
        {
            // Same clear as the confirmed path, but with no dialogs: the course restarts as soon
            // as the clear resolves.
            Modele.Log.ClearUserLogs().Then((count) => { CourseRunner.Restart(); });
        }

        public static void Show()
        {
            // The demo reset button is hidden while the panel is shown. Hide brings it back, in
            // the demo build only.
            Instance.DemoReset.gameObject.SetActive(false);
            Instance.MainPanel.SetActive(true);
            StateChanged?.Invoke();
            Instance.PlayerDebugage.enabled = true;
        }

        public static void Hide()
        {
            if (Web.Authentication.IsDemoVersion)
            {
                Instance.DemoReset.gameObject.SetActive(true);
            }
            Instance.MainPanel.SetActive(false);
            StateChanged?.Invoke();
            Instance.PlayerDebugage.enabled = false;
        }
        public static void Toggle()
        {
            // Throws when no manager exists, since Instance is dereferenced directly.
            if (Instance.MainPanel.activeSelf)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }
    }
}
