/*
 * Runs the apartment scene and its balcony trip. Start announces entry and shows the minimap. The
 * static GoBalcon and QuitBalcon take the player out to the additively loaded Outdoor scene and
 * back, and OnBalcony guards the return.
 */
using System;
using IXMETEC.Module;
using IXMETEC.Tools.Signal;
using IXMETEC.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = System.Object;

namespace IXMETEC.Places
{
    public class AppartController : MonoBehaviour
    {
        private static bool OnBalcony;

        private static AppartController Instance;

        protected void Start()
        {
            Instance = this;
            SignalManager.SendSignal("Appartement_Enter");
            SignalManager.SendSignal("Appartement_Enter_External");
            Minimap.Show();
        }
        private void OnTriggerEnter(Collider other)
        {
            // Entering the apartment sets Marin's floor to 1, which swaps the visible corridor
            // props.
            MarinController.Floor = 1;
        }

        public void GoBalcon()
        {
            GoBalcon(null);
        }

        public void QuitBalcon()
        {
            QuitBalcon(null);
        }

        public static void GoBalcon(Action callback)
        {
            if (Instance == null) return;
            // Nothing happens unless an apartment has started. Once Outdoor has loaded, the
            // apartment component is disabled, the caller's callback runs and the balcony signals
            // go out.
            GameManager.Instance.LoadSceneAsyncAdd("Outdoor", () =>
            {
                Instance.enabled = false;
                callback?.Invoke();
                OnBalcony = true;
                SignalManager.SendSignal("spawn-balcon");
                SignalManager.SendSignal("Alizee_506_Balcon_Entered");
            });
        }

        public static void QuitBalcon(Action callback)
        {
            if (!OnBalcony) return;
            GameManager.Instance.UnloadScene("Outdoor", () =>
            {
                if (Instance != null)
                {
                    Instance.enabled = true;
                }
                Minimap.Show();
                Action loadSceneAction = () => {
                    callback?.Invoke();
                    OnBalcony = false;
                    SignalManager.SendSignal("back-in-apt");
                    SignalManager.SendSignal("Alizee_506_Balcon_Quit");
                    SceneManager.SetActiveScene(SceneManager.GetSceneByName("Appartement"));
                };
                // If the apartment scene was unloaded in the meantime, it is loaded again first.
                // Either way the signals go out, and the apartment becomes the active scene last.
                if (!SceneManager.GetSceneByName("Appartement").IsValid())
                {
                    GameManager.Instance.LoadSceneAsyncAdd("Appartement", loadSceneAction);
                }
                else
                {
                    loadSceneAction();
                }

            });
        }
    }
}
