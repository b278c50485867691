/*
 * Starts the shared modules once per run and handles the loading that happens after login. The
 * first Awake runs StartModules and sets the static GameStarted flag, so copies created later by
 * scene reloads destroy themselves. StartModules instantiates the base prefabs, initializes the
 * services, restores the mute setting and subscribes to AuthManager.AuthenticatedEvent. That
 * subscription instantiates the post-login prefabs and loads four caches before setting CacheDone,
 * which InvokeAfterCaching waits for.
 */
using IXMETEC.Module;
using IXMETEC.UI;
using IXMETEC.UI.Toaster;
using UnityEngine;
using Veldador.Modele;
using System.Threading.Tasks;
using Veldador.Runner;
using IXMETEC.Tools;
using IXMETEC.MiniGame;

namespace Veldador
{
    public class Initializer : MonoBehaviour
    {
        static bool GameStarted = false;
        [SerializeField] GameObject[] Prefabs;
        [SerializeField] GameObject[] PrefabsAfterAuth;
        public static bool CacheDone = false;
        /// <summary>
        /// Set only in InitAfterAuth, so the first StartModules call always instantiates its
        /// prefabs, and no prefabs are instantiated after the first authentication.
        /// </summary>
        static bool PrefabsAreInstantiated = false;

        void Awake()
        {
            // Prevent multiple instantiation
            if (GameStarted)
            {
                Destroy(gameObject);
                return;
            }

            StartModules();
            GameStarted = true;
        }

        void StartModules()
        {
            Application.targetFrameRate = 60;

            InstantiatePrefabs(Prefabs);

            InputManager.Init();
            Canvas720p.Get();
            Proposal.Init();
            RoundMessage.Init();
            Phone.Initialize();
            Log.InitGraph();
            BinderManager.Init();
            DocumentReader.Init();
            SessionMenu.Init();
            Minimap.Initialize();
            NotificationManager.Initialize();
			CGU.Init();
            ScenarioRunner.Init();
            MiniGameManager.Init();
            PlaceManager.Init();

            if (PlayerPrefs.HasKey("Game Muted"))
            {
                // A stored 1 means muted, which gives volume 0. Any other stored value gives full
                // volume.
                AudioListener.volume = PlayerPrefs.GetInt("Game Muted") == 1 ? 0 : 1;
            }

            // Subscribed once, because StartModules runs only in the first Awake.
            AuthManager.AuthenticatedEvent += () =>
            {
                InitAfterAuth(PrefabsAfterAuth);
            };
        }

        static void InstantiatePrefabs(GameObject[] prefabs)
        {
            if (!PrefabsAreInstantiated)
            {
                for (int i = 0; i < prefabs.Length; i++)
                {
                    Instantiate(prefabs[i]);
                }
            }
        }

        /// <summary>
        /// Each of the four cache loads decrements the counter in either its Then or its Catch. A
        /// failed load therefore still lets the wait finish. Example: three succeed and one fails,
        /// the counter reaches 0, and CacheDone becomes true.
        /// </summary>
        static async void InitAfterAuth(GameObject[] prefabs)
        {
            InstantiatePrefabs(prefabs);
            PrefabsAreInstantiated = true;

            int cacheCount = 4;
            Game.InitCache().Then(() => cacheCount--).Catch(err => { Debug.LogError(err); cacheCount--; });
            Jauge.InitCache().Then(() => cacheCount--).Catch(err => { Debug.LogError(err); cacheCount--; });
            Scenario.InitCache().Then(() => cacheCount--).Catch(err => { Debug.LogError(err); cacheCount--; });
            Log.InitCache().Then(() => cacheCount--).Catch(err => { Debug.LogError(err); cacheCount--; });


            // wait for cache to finish 
            while (cacheCount > 0)
            {
                await Task.Delay(100);
            }

            CacheDone = true;
        }

        /// <summary>
        /// Invoke an action after the caching is done
        /// </summary>
        /// <param name="action"> actions to invoke </param>
        public static async void InvokeAfterCaching(System.Action action)
        {
            // A null action returns at once without waiting.
            if (action == null) return;

            // Nothing in this class resets CacheDone, so once the first caching completes, later
            // calls run their action right away.
            while (!CacheDone)
            {
                await Task.Delay(50);
            }

            action.Invoke();
        }
    }
}
