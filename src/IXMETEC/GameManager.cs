/*
 * Keeps one scene-persistent manager that drives the session: at start it sends the player to the
 * Auth place, and while a user is logged in it logs them out after a long idle period. It wraps
 * Unity's scene loading and unloading so callers get a callback when the work ends. Loads and
 * unloads can go through LoadingScreen.Loading, which gets an action that starts the coroutine, a
 * predicate that reports when it has finished, and a flag. All coroutines, including those started
 * from static code, run on the single Instance, so they stop if that object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Veldador;
using Veldador.Player;
using Veldador.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cinemachine;
using MHLab.Patch.Launcher.Scripts;
using IXMETEC;
using IXMETEC.Tools;
using IXMETEC.Module;
using IXMETEC.Tools.Signal;
using UnityEngine.Playables;

namespace IXMETEC
{
    /// <summary>
    /// This singleton manage the game state
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        #region DECLARATION

        /// <summary>
        /// Set by the first Awake; any later copy destroys itself, so this always points to the
        /// surviving manager.
        /// </summary>
        public static GameManager Instance { get; private set; }

        /// <summary>
        /// Compared against TimeSpan.TotalMinutes in CheckInactivity, so a value of 10 means ten
        /// whole minutes without any tracked activity.
        /// </summary>
        [Tooltip("Time of inactivity (in minutes) before logging out")]
        [SerializeField] private float DeconnectionTimeOut;

        public bool canMove;
        //Is the player playing a minigame
        public bool onMiniGame = false;

        [NonSerialized]
        public float progression;

        [NonSerialized]
        public bool isInMES = false;

        /// <summary>
        /// True only while a scene named "Outdoor" is in the loaded scene list, because
        /// GetSceneByName returns an invalid scene otherwise.
        /// </summary>
        public bool isExterior
        {
            get
            {
                return (SceneManager.GetSceneByName("Outdoor").IsValid());
            }
        }

        public List<String> LoadingScene;
        public List<String> UnloadingScenes;
        /// <summary>
        /// Reports loading whenever either list holds a name, for example one pending load and no
        /// pending unload gives 1 + 0 &gt; 0.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                if (LoadingScene == null && UnloadingScenes == null)
                {
                    return false;
                }

                return LoadingScene.Count + UnloadingScenes.Count > 0;
            }
        }
        #endregion

        // Awake is called when the script instance is being loaded.
        /// <summary>
        /// Sets the GameManager singleton if it doesn't exist and set it DontDestroyOnLoad;
        /// </summary>
        void Awake()
        {
            // A second manager arriving with a newly loaded scene is removed before it can
            // overwrite the singleton or its lists.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            this.LoadingScene = new List<String>();
            this.UnloadingScenes = new List<String>();
            // Called on the component, which Unity applies to the whole GameObject so it survives
            // Single-mode scene loads.
            DontDestroyOnLoad(this);
        }

        void Start()
        {
            PlaceManager.GoToPlace(PlaceManager.PlaceName.Auth, false);
        }

        void Update()
        {
            if (Veldador.Web.Authentication.IsLogged)
            {
                this.CheckInactivity();
            }
        }

        /// <summary>
        /// Logs out only when every one of the four activity timestamps is older than the timeout;
        /// each later check runs only if the earlier one was already stale. With a 10 minute
        /// timeout, legs idle for 12 minutes but eyes moved 3 minutes ago stops at the second test
        /// and nothing happens.
        /// </summary>
        private void CheckInactivity()
        {
            DateTime now = DateTime.Now;
            double timeInactive = (now - PlayerLegs.LastMovementTime).TotalMinutes;
            if (timeInactive > DeconnectionTimeOut)
            {
                timeInactive = (now - VeldadorPlayerEyes.LastMovementTime).TotalMinutes;
                if (timeInactive > DeconnectionTimeOut)
                {
                    timeInactive = (now - VeldadorPlayer.LastClicTime).TotalMinutes;
                    if (timeInactive > DeconnectionTimeOut)
                    {
                        timeInactive = (now - UI.PhoneMessage.LastAudioTime).TotalMinutes;
                        if (timeInactive > DeconnectionTimeOut)
                        {
                            AuthManager.LogOut();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all loaded scenes behind the loading screen. Returns true only when a load was
        /// actually started; for an unknown name or a scene already loaded it runs the callback at
        /// once and returns false, so callers always get their callback exactly once.
        /// </summary>
        public bool LoadSceneAsync(string name, Action callback = null)
        {
            Int32 build = _sceneIndexFromName(name);
            if (build < 0)
            {
                TaggedLog.LogError(TaggedLog.LogTag.Manager, "Unable to find build index for scene named " + name + ".");
                if (callback != null)
                {
                    callback();
                }
                return false;
            }

            if (!SceneManager.GetSceneByBuildIndex(build).isLoaded)
            {
                bool loaded = false;

                // The predicate reads the captured loaded flag, which flips only inside the
                // completion callback, so the loading screen can tell when the coroutine has
                // finished.
                LoadingScreen.Loading(new Action(() =>
                    StartCoroutine(LoadYourAsyncScene(name, LoadSceneMode.Single, () =>
                    {
                        loaded = true;
                        if (callback != null)
                            callback();
                    }))), () => loaded, false);
                return true;
            }

            if (callback != null)
            {
                callback();
            }
            return false;
        }

        /// <summary>
        /// Same rules and return values as LoadSceneAsync, but the coroutine starts immediately
        /// with no loading screen.
        /// </summary>
        public bool LoadSceneAsyncWithoutLoadingScreen(string name, Action callback = null)
        {
            Int32 build = _sceneIndexFromName(name);
            if (build < 0)
            {
                TaggedLog.LogError(TaggedLog.LogTag.Manager, "Unable to find build index for scene named " + name + ".");
                if (callback != null)
                {
                    callback();
                }
                return false;
            }

            if (!SceneManager.GetSceneByBuildIndex(build).isLoaded)
            {
                StartCoroutine(LoadYourAsyncScene(name, LoadSceneMode.Single, () =>
                    {
                        if (callback != null)
                            callback();
                    }));
                return true;
            }

            if (callback != null)
            {
                callback();
            }
            return false;
        }

        /// <summary>
        /// Lets static code run coroutines on the persistent manager; when no instance exists the
        /// enumerator is silently dropped.
        /// </summary>
        public static void StartCoroutineStatic(IEnumerator enumerator)
        {
            if (Instance == null)
            {
                return;
            }

            Instance.StartCoroutine(enumerator);
        }

        /// <summary>
        /// Polls the operation once per frame and runs the callback only after Unity reports the
        /// load as done.
        /// </summary>
        private IEnumerator LoadYourAsyncScene(string name, LoadSceneMode mode, Action callback = null)
        {

            // The Application loads the Scene in the background as the current Scene runs.
            // This is particularly good for creating loading screens.

            AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(name, mode);

            // Wait until the asynchronous scene fully loads
            while (!asyncLoad.isDone)
            {
                yield return null;
            }

            if (callback != null) callback();
        }

        /// <summary>
        /// Load additively a scene
        /// </summary>
        /// <param name="name">The name of the scene to load</param>
        /// <param name="callback">Call back to execute when the loading will be over</param>
        /// <returns>True if loading, false if not</returns>
        public bool LoadSceneAsyncAdd(string name, Action callback = null)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                callback?.Invoke();
                return false;
            }

            // Scenes already open are matched by name before the build lookup, so a second request
            // is logged and answered with the callback instead of a duplicate additive copy.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                if (name == SceneManager.GetSceneAt(i).name)
                {
                    TaggedLog.Log(TaggedLog.LogTag.Manager, "Try to load the scene " + name + ", but it's already loaded");
                    callback?.Invoke();
                    return false;
                }
            }

            Int32 build = _sceneIndexFromName(name);
            if (build == -1)
            {
                TaggedLog.LogError(TaggedLog.LogTag.Manager, "Unable to find build index for scene named " + name + ".");
                // An unknown scene name also sends the "Front_LogeRS" signal, which the variant
                // without a loading screen does not do.
                SignalManager.SendSignal("Front_LogeRS");

                callback?.Invoke();
                return false;
            }

            Scene scene = SceneManager.GetSceneByBuildIndex(build);

            var isMES = false;

            // Names beginning with "MES", such as "MES12", pass true as the loading screen's third
            // argument; all other loads here pass false.
            if (name.StartsWith("MES"))
            {
                isMES = true;
            }

            if (!scene.isLoaded)
            {
                var loaded = false;

                LoadingScreen.Loading(new Action(() =>
                    StartCoroutine(LoadYourAsyncScene(name, LoadSceneMode.Additive, () =>
                    {
                        loaded = true;
                        callback?.Invoke();
                    }))), () => loaded, isMES);
                return true;
            }

            callback?.Invoke();
            return false;

        }

        /// <summary>
        /// Load additively a scene
        /// </summary>
        /// <param name="name">The name of the scene to load</param>
        /// <param name="callback">Call back to execute when the loading will be over</param>
        /// <returns>True if loading, false if not</returns>
        public bool LoadSceneAsyncAddWithoutLoadingScreen(string name, Action callback = null)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                callback?.Invoke();
                return false;
            }

            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                if (name == SceneManager.GetSceneAt(i).name)
                {
                    TaggedLog.Log(TaggedLog.LogTag.Manager, "Try to load the scene " + name + ", but it's already loaded");
                    callback?.Invoke();
                    return false;
                }
            }

            Int32 build = _sceneIndexFromName(name);
            if (build < 0)
            {
                TaggedLog.LogError(TaggedLog.LogTag.Manager, "Unable to find build index for scene named " + name + ".");
                callback?.Invoke();
                return false;
            }

            Scene scene = SceneManager.GetSceneByBuildIndex(build);
            if (!scene.isLoaded)
            {
                StartCoroutine(LoadYourAsyncScene(name, LoadSceneMode.Additive, () =>
                {
                    callback?.Invoke();
                }));
                return true;
            }

            callback?.Invoke();
            return false;
        }

        /// <summary>
        /// Performs no check itself: an unknown or unloaded name reaches UnloadSceneAsync as an
        /// invalid scene, which still runs the callback.
        /// </summary>
        public void UnloadScene(String name, Action callback = null)
        {

            bool unloaded = false;
            LoadingScreen.Loading(new Action(() => StartCoroutine(UnloadSceneAsync(name, () =>
            {
                unloaded = true;
                if (callback != null) callback();
            }))), () => unloaded, false);
            return;
        }

        /// <summary>
        /// Unlike the name overload, an invalid scene starts nothing and the callback is never
        /// invoked.
        /// </summary>
        public void UnloadScene(Scene scene, Action callback = null)
        {
            if (scene.IsValid())
            {
                bool unloaded = false;
                LoadingScreen.Loading(new Action(() => StartCoroutine(UnloadSceneAsync(scene, () =>
                {
                    unloaded = true;
                    if (callback != null) callback();
                }))), () => unloaded, false);
            }
            return;
        }

        public void UnloadSceneWithoutLoadingScreen(String name, Action callback = null)
        {
            StartCoroutine(UnloadSceneAsync(name, () =>
            {
                if (callback != null) callback();
            }));
            return;
        }

        private IEnumerator UnloadSceneAsync(String name, Action callback)
        {
            return UnloadSceneAsync(SceneManager.GetSceneByName(name), callback);
        }

        /// <summary>
        /// A null operation skips the wait loop; the callback runs in every case.
        /// </summary>
        private IEnumerator UnloadSceneAsync(Scene scene, Action callback)
        {
            if (scene.IsValid())
            {
                AsyncOperation asyncUnload = SceneManager.UnloadSceneAsync(scene);

                while (asyncUnload != null && !asyncUnload.isDone)
                {
                    // Wait until the asynchronous scene unload.
                    yield return null;
                }

                if (callback != null) callback();
            }
            else if (callback != null) callback();
        }

        /// <summary>
        /// Extracts the bare file name from the build path, for example
        /// "Assets/Scenes/Outdoor.unity" becomes "Outdoor.unity" and then "Outdoor"; a path without
        /// a slash starts from index 0.
        /// </summary>
        private String _nameFromIndex(Int32 BuildIndex)
        {
            String path = SceneUtility.GetScenePathByBuildIndex(BuildIndex);
            int slash = path.LastIndexOf('/');
            String name = path.Substring(slash + 1);
            int dot = name.LastIndexOf('.');
            return name.Substring(0, dot);
        }

        /// <summary>
        /// Linear scan over build settings returning the first index whose file name matches
        /// exactly, or -1, which the callers treat as "not found".
        /// </summary>
        private Int32 _sceneIndexFromName(String sceneName)
        {
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                if (_nameFromIndex(i) == sceneName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Ends the web session when the application closes, through Authentication.LogOut rather
        /// than the AuthManager.LogOut used for inactivity.
        /// </summary>
        private void  OnApplicationQuit()
        {
            Veldador.Web.Authentication.LogOut();
        }

    }

}
