/*
 * Unloads a list of scenes when triggered, sending the before-unloading signals first. Once the
 * unload callbacks have counted up to the list length, it runs the inherited actions and then the
 * after-unloading signals. Unlike the loading catcher, it does not check which scenes are open, so
 * every id is passed to GameManager. With an empty or absent list only the actions run, and no
 * signals are sent.
 */
using RSG;
using System.Collections.Generic;
using IXMETEC.Module;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXMETEC.Tools.Signal
{
    public class UnloadSceneSignalCatcher : SignalCatcher
    {
        [SerializeField] private List<string> m_SceneIds;
        [SerializeField] private List<string> SignalsToSendBeforeUnloading;
        [SerializeField] private List<string> SignalsToSendAfterUnloading;
        [SerializeField] private bool WithoutLoadingScreen;


        public override void TriggerSelf()
        {
            if (m_SceneIds == null || m_SceneIds.Count == 0)
            {
                base.TriggerSelf();
                return;
            }

            // Actions and after-signals run once, when the last unload reports back.
            int counter = 0;
            SendSignals();
            foreach (var sceneId in m_SceneIds)
            {
                if (WithoutLoadingScreen)
                {
                    GameManager.Instance.UnloadSceneWithoutLoadingScreen(sceneId, () =>
                    {
                        // The counter is shared by every callback; with three ids, only the third
                        // callback to report passes this test, whatever order they finish in.
                        if (++counter == m_SceneIds.Count)
                        {
                            base.TriggerSelf();
                            SendAfterSignals();
                        }
                    });
                }
                else
                {
                    GameManager.Instance.UnloadScene(sceneId, () =>
                    {
                        if (++counter == m_SceneIds.Count)
                        {
                            base.TriggerSelf();
                            SendAfterSignals();
                        }
                    });
                }

            }
        }

        private void SendSignals()
        {
            // Blank and whitespace-only entries are skipped, so they never reach SignalManager.
            foreach (string action in SignalsToSendBeforeUnloading)
            {
                if (string.IsNullOrWhiteSpace(action))
                    continue;

                SignalManager.SendSignal(action);
            }
        }
        private void SendAfterSignals()
        {
            foreach (string action in SignalsToSendAfterUnloading)
            {
                if (string.IsNullOrWhiteSpace(action))
                    continue;

                SignalManager.SendSignal(action);
            }
        }
    }
}
