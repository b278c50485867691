/*
 * Loads a set of scenes additively when triggered and runs the catcher's actions once every listed
 * scene is present. A trigger can first hide the current proposal and subtitle. It then sends the
 * before-loading signals, requests a load for each id not already open, and counts completions in
 * a counter shared by all callbacks. When the count reaches the list size, the inherited actions
 * run and the after-loading signals go out. With an empty or absent list only the actions run, and
 * neither signal list is sent.
 */
using System.Collections.Generic;
using IXMETEC.Module;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXMETEC.Tools.Signal
{
    public class LoadSceneSignalCatcher : SignalCatcher
    {
        [SerializeField] private List<string> m_SceneIds;
        [SerializeField] private List<string> SignalsToSendBeforeLoading;
        [SerializeField] private List<string> SignalsToSendAfterLoading;
        [SerializeField] private bool WithoutLoadingScreen;
        [SerializeField] private bool HideUIOnLoad = true;

        public override void TriggerSelf()
        {
            if (HideUIOnLoad)
            {
                UI.Toaster.Proposal.GetCurrentlyDisplayed()?.Hide();
                Veldador.UI.Subtitle.Hide();
            }

            if (m_SceneIds == null || m_SceneIds.Count == 0)
            {
                base.TriggerSelf();
                return;
            }

            Loading();
        }

        private void Loading()
        {
            int counter = 0;
            SendSignals();
            System.Action onEnd = () =>
            {
                base.TriggerSelf();
                SendAfterSignals();
            };

            foreach (var sceneId in m_SceneIds)
            {
                // Scenes are matched by name against every scene now loaded. A match counts as
                // done at once, with no load request, so if all are open the end step runs before
                // Loading returns.
                bool sceneIdIsAlreadyLoaded = false;

                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    if (sceneId == SceneManager.GetSceneAt(i).name)
                    {
                        // Each list entry adds one to the counter, duplicates included, so with
                        // ids A, A, B the end step waits for three counts.
                        if (++counter == m_SceneIds.Count)
                        {
                            onEnd();
                        }
                        sceneIdIsAlreadyLoaded = true;
                        break;
                    }
                }

                if (!sceneIdIsAlreadyLoaded)
                {
                    if (WithoutLoadingScreen)
                    {
                        GameManager.Instance.LoadSceneAsyncAddWithoutLoadingScreen(sceneId, () =>
                            {
                                if (++counter == m_SceneIds.Count)
                                {
                                    onEnd();
                                }
                            });
                    }
                    else
                    {
                        GameManager.Instance.LoadSceneAsyncAdd(sceneId, () =>
                        {
                            if (++counter == m_SceneIds.Count)
                            {
                                onEnd();
                            }
                        });
                    }
                }

            }
        }

        private void SendSignals()
        {
            foreach (string action in SignalsToSendBeforeLoading)
            {
                if (string.IsNullOrWhiteSpace(action))
                    continue;

                SignalManager.SendSignal(action);
            }
        }
        private void SendAfterSignals()
        {
            foreach (string action in SignalsToSendAfterLoading)
            {
                if (string.IsNullOrWhiteSpace(action))
                    continue;

                SignalManager.SendSignal(action);
            }
        }

    }
}
