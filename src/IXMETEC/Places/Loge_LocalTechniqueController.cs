/*
 * Controls the lodge technical room, where the player sits in a chair or stands while on-screen
 * panels change. Panels are never referenced directly: each is shown or hidden by a signal built
 * from its Panel name. The static Sit flag tracks posture, and SittingStanding marks a transition
 * in progress. Start and OnDestroy both reset Sit, so it is false whenever no lodge is running.
 */
using System.Collections.Generic;
using IXMETEC.Module;
using UnityEngine;
using UnityEngine.SceneManagement;
using Veldador.Player;
using IXMETEC.Tools.Signal;
using Veldador.Runner;

namespace IXMETEC.Places
{
    public class Loge_LocalTechniqueController : InteriorController
    {
        public static Loge_LocalTechniqueController Instance;
        [SerializeField]
        private GameObject BinderObject;

        /// <summary>
        /// True while a sit or stand transition runs. SitDown and StandUp return early while it is
        /// set, and both success and failure clear it.
        /// </summary>
        private bool SittingStanding;

        public enum Panel
        {
            StandUp,
            SitDown,
            EnterLocal,
            Exit,
            Binder
        }

        /// <summary>
        /// Indique si le joueur est assi ou non
        /// </summary>
        public static bool Sit
        {
            get
            {
                return _Sit;
            }
        }

        /// <summary>
        /// Door table for the Loge place, filled by DoorController registration.
        /// </summary>
        public static Dictionary<string, DoorController> Doors = new Dictionary<string, DoorController>();

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        private static bool _Sit = false;

        protected override void Start()
        {
            _Sit = false;
            SceneManager.SetActiveScene(gameObject.scene);
            base.Start();
            SignalManager.SendSignal("Minimap_Hide");
            DeactivatePanels(new[] { Panel.StandUp, Panel.Binder });
        }

        public void SitDown()
        {
            if (SittingStanding) return;

            // Sit turns true before the sit animation finishes, so readers see the new posture as
            // soon as the request is accepted.
            _Sit = true;
            this.SittingStanding = true;
            SignalManager.SendSignal("Loge_ChairTeleport");

            VeldadorPlayer.Instance.SitDown().Then(() =>
            {
                // During the lodge scenario, the stand-up and binder panels stay hidden; otherwise
                // only stand-up is offered. The sit, enter and exit panels are hidden in both
                // cases.
                if (ScenarioRunner.RunningLogeScenario)
                {
                    DeactivatePanel(Panel.StandUp);
                    DeactivatePanel(Panel.Binder);
                }
                else
                {
                    ActivatePanel(Panel.StandUp);
                }
                DeactivatePanels(new[] { Panel.SitDown, Panel.EnterLocal, Panel.Exit });
                this.SittingStanding = false;
                SignalManager.SendSignal("Loge_SitDown_End");
            }).Catch(err => {
                this.SittingStanding = false;
            });
        }
        
        public void StandUp()
        {
            if (this.SittingStanding) return;
            _Sit = false;
            this.SittingStanding = true;

            VeldadorPlayer.Instance.StandUp().Then(() =>
            {
                // Standing shows again the three panels that sitting hid, and hides stand-up and
                // the binder.
                DeactivatePanels(new[] { Panel.StandUp, Panel.Binder });
                ActivatePanels(new[] { Panel.SitDown, Panel.EnterLocal, Panel.Exit });
                this.SittingStanding = false;
            }).Catch(err => {
                this.SittingStanding = false;
            });
        }

        public void OpenBinder()
        {
            BinderManager.Display();
        }

        public void ShowBinder()
        {
            BinderObject.SetActive(true);
        }

        public void HideBinder()
        {
            BinderObject.SetActive(false);
        }

        public static void ActivatePanel(Panel panel)
        {
            // Panel.EnterLocal gives Loge_EnterLocal_Activate; the Deactivate methods build the
            // same name ending in _Deactivate.
            SignalManager.SendSignal("Loge_" + panel.ToString() + "_Activate");
        }

        public static void ActivatePanels(params Panel[] panels)
        {
            for(int i = 0; i < panels.Length; i++)
            {
                SignalManager.SendSignal("Loge_" + panels[i].ToString() + "_Activate");
            }
        }

        public static void DeactivatePanel(Panel panel)
        {
            SignalManager.SendSignal("Loge_" + panel.ToString() + "_Deactivate");
        }

        public static void DeactivatePanels(params Panel[] panels)
        {
            for (int i = 0; i < panels.Length; i++)
            {
                SignalManager.SendSignal("Loge_" + panels[i].ToString() + "_Deactivate");
            }
        }

        public static bool Revision = false;

        private void OnDestroy()
        {
            // Reset flag de la loge
            Loge_LocalTechniqueController._Sit = false;
        }
    }

}
