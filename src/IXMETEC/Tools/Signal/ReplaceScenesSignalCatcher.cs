/*
 * Swaps scenes in three phases. It loads every scene in one list additively, runs the inherited
 * actions once the last load reports back, and then unloads every scene in a second list. Unless
 * the no-loading-screen flag is set, a loading screen is shown that polls the finished field. The
 * last unload callback sets that field, so the screen stays up across all three phases.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXMETEC.Tools.Signal
{
    public class ReplaceScenesSignalCatcher : SignalCatcher
    {
        [SerializeField] string[] ToLoad;
        [SerializeField] string[] ToUnload;
        [SerializeField] bool WithourLoadingScreen;

        /// <summary>
        /// Read only by the polling lambda given to the loading screen. It is reset on each trigger
        /// so a second run does not see the true left by the first.
        /// </summary>
        bool finished;

        public override void TriggerSelf()
        {
            finished = false;
            if (!WithourLoadingScreen)
            {
                IXMETEC.Module.LoadingScreen.Loading(() => { return finished; });
            }
            // Order: load all, then run actions, then unload.
            Load();
        }

        private void Load()
        {
            // With nothing to load, the actions and the unloads run at once.
            if (ToLoad.Length == 0)
            {
                base.TriggerSelf();
                Unload();
                return;
            }
            int counter = 0;
            for (int i = 0; i < ToLoad.Length; i++)
            {
                if (WithourLoadingScreen)
                {
                    GameManager.Instance.LoadSceneAsyncAddWithoutLoadingScreen(ToLoad[i], () =>
                    {
                        // The counter is shared by all load callbacks, so only the callback that
                        // brings it to the list length runs the actions and starts unloading.
                        if (++counter >= ToLoad.Length)
                        {
                            base.TriggerSelf();
                            Unload();
                        }
                    });
                }
                else
                {
                    GameManager.Instance.LoadSceneAsyncAdd(ToLoad[i], () =>
                    {
                        if (++counter >= ToLoad.Length)
                        {
                            base.TriggerSelf();
                            Unload();
                        }
                    });
                }
            }
        }

        private void Unload()
        {
            // With nothing to unload, the loading screen may go at once.
            if (ToUnload.Length == 0)
            {
                finished = true;
                return;
            }
            int counter = 0;
            for (int i = 0; i < ToUnload.Length; i++)
            {
                if (WithourLoadingScreen)
                {
                    // Without the loading screen, no callback is passed and finished is left
                    // unchanged; nothing polls it in this mode.
                    GameManager.Instance.UnloadSceneWithoutLoadingScreen(ToUnload[i], null);
                }
                else
                {
                    GameManager.Instance.UnloadScene(ToUnload[i], () =>
                    {
                        if (++counter >= ToUnload.Length)
                        {
                            finished = true;
                        }
                    });
                }
            }
        }
    }
}
