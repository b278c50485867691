/*
 * Scene-step methods for an introduction sequence, each run on its own. They show or hide
 * characters, send named signals through SignalManager, fade the screen and queue screencast
 * videos from StreamingAssets. The video methods are async void and wait in real time with
 * Task.Delay before calling ShowScreenCast, so the caller goes on at once and a started timer
 * can't be cancelled.
 */
using Veldador.Player;
using System.IO;
using System.Threading.Tasks;
using IXMETEC.Module;
using IXMETEC.Places;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;

namespace IXMETEC.MES
{
    public class MESIntroduction : MonoBehaviour
    {
        [SerializeField]
        private Transform car;
        [SerializeField]
        private Transform rs;
        [SerializeField]
        private GameObject Dame;
        [SerializeField]
        private Animator MusicAnimator;

        public void SetupRSDialogScene()
        {
            rs.gameObject.SetActive(true);
            Dame.SetActive(false);
            VeldadorPlayer.Instance.SmoothLookAt(rs, false);
            Tools.Signal.SignalManager.SendSignal("M00SpawnPlayer");
            // Each call starts its own 26 s timer, so calling this and FadeBeforePhone queues the
            // Zalvatro video twice.
            ScreenCastZalvatro();
        }

        public void HideRS()
        {
            // Passes an action that hides rs and sends M00_RS_Disappeared, along with a condition
            // that is always true.
            LoadingScreen.Loading(
                () =>
                {
                    rs.gameObject.SetActive(false);
                    Tools.Signal.SignalManager.SendSignal("M00_RS_Disappeared");
                },
                () => { return true; },
                false
            );
        }

        public void CarDisappear()
        {
            Tools.Objects.FadeAway(car, () =>
            {
                Destroy(car.gameObject);
            });
            // Sent right away, before the fade ends and the car is destroyed.
            Tools.Signal.SignalManager.SendSignal("M02_RS_parler_Activate");
        }

        public void FadeBeforePhone()
        {
            // Everything in the callback runs only after the 1 s fade out: rs is destroyed, the
            // screen fades back in, the player is unfrozen, the Zalvatro timer starts and three
            // panels are turned off.
            SceneTransition.FadeOut(1f, () => 
            {
                Destroy(rs.gameObject);
                SceneTransition.FadeIn(1f); 
                Tools.Signal.SignalManager.SendSignal("M02-FadeEnd");
                VeldadorPlayer.Instance.UnfreezePlayer(false);
                ScreenCastZalvatro();
                Loge_LocalTechniqueController.DeactivatePanels(new Loge_LocalTechniqueController.Panel[] {
                                    Loge_LocalTechniqueController.Panel.StandUp,
                                    Loge_LocalTechniqueController.Panel.SitDown,
                                    Loge_LocalTechniqueController.Panel.Exit
                                });
            }, false);
        }

        public void ScreenCastLibrary()
        {
            // Path.GetFullPath turns the StreamingAssets path into an absolute one.
            Veldador.VideoPedagogique.ShowScreenCast(Path.GetFullPath(Application.streamingAssetsPath + "/Videos/ScreenCasts/JI-ScreenCast-Library.mp4"));
            // Sent as soon as ShowScreenCast returns.
            SignalManager.SendSignal("M01_ScreenCast_Library_Done");
        }

        public async void ScreenCastZalvatro()
        {
            await Task.Delay(26000);
            Veldador.VideoPedagogique.ShowScreenCast(Path.GetFullPath(Application.streamingAssetsPath + "/Videos/ScreenCasts/JI-ScreenCast-Zalvatro.mp4"));
        }

        public async void ScreenCastVideoExpert()
        {
            await Task.Delay(10000);
            Veldador.VideoPedagogique.ShowScreenCast(Path.GetFullPath(Application.streamingAssetsPath + "/Videos/ScreenCasts/JI-ScreenCast-VideoExpert.mp4"));
        }

        public async void ScreenCastGauges()
        {
            SignalManager.SendSignal("M01_ScreenCast_Gauges_Done");
            // The Done signal goes out first, and the video follows 4250 + 1000 = 5250 ms later.
            await Task.Delay(4250 + 1000);
            Veldador.VideoPedagogique.ShowScreenCast(Path.GetFullPath(Application.streamingAssetsPath + "/Videos/ScreenCasts/JI-ScreenCast-Gauges.mp4"));
        }

        public void StopMusic()
        {
            MusicAnimator.SetTrigger("Pause");
        }
    }
}
