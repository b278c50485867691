using UnityEngine;
using UnityEngine.SceneManagement;

namespace IXMETEC.Tools.Signal
{
    public class ReplaceScenesSignalCatcher : SignalCatcher
    {
        [SerializeField] string[] ToLoad;
        [SerializeField] string[] ToUnload;
        [SerializeField] bool WithourLoadingScreen;

        bool finished;

        public override void TriggerSelf()
        {
            // Reset on each trigger. The loading screen polls this flag and stays up until every
            // unload has reported back.
            finished = false;
            if (!WithourLoadingScreen)
            {
                IXMETEC.Module.LoadingScreen.Loading(() => { return finished; });
            }
            // Order: load all, then run actions, then unload. With an empty ToLoad no load
            // completes, so actions and Unload are never reached.
            Load();
        }

        private void Load()
        {
            int counter = 0;
            for (int i = 0; i < ToLoad.Length; i++)
            {
                if (WithourLoadingScreen)
                {
                    GameManager.Instance.LoadSceneAsyncAddWithoutLoadingScreen(ToLoad[i], () =>
                    {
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
            int counter = 0;
            for (int i = 0; i < ToUnload.Length; i++)
            {
                if (WithourLoadingScreen)
                {
                    // Without the loading screen nobody waits on finished, so no callback is
                    // passed.
                    GameManager.Instance.UnloadSceneWithoutLoadingScreen(ToUnload[i], null);
                }
                else
                {
                    GameManager.Instance.UnloadScene(ToUnload[i], () =>
                    {
                        // With an empty ToUnload this never runs and finished stays false.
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
