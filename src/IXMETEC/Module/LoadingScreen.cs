/*
 * Keeps one loading overlay alive across scenes and keeps it up while any registered predicate is
 * still false. Loading shows the overlay, plays a fade sound and adds a predicate; Update fades
 * in, runs actions queued until the overlay is opaque, drops predicates that are null or return
 * true, and hides once none remain. Fade-out waits gapLimit frames, then fades; sounds are
 * disabled when fully shown and re-enabled when fully hidden. Listeners added through
 * AddListenerOnHide run at the next Hide, or at once if nothing is loading.
 */
using System;
using IXMETEC.Audio;
using IXMETEC.Tools;
using UnityEngine;

namespace IXMETEC.Module
{
    public class LoadingScreen : MonoBehaviour
    {

        #region Inspector Fields
        [SerializeField]
        private CanvasGroup CanvasGroup;
        [SerializeField]
        private GameObject LoadingImage;
        #endregion

        #region Properties
        /// <summary>
        /// Used as a multiplier on the frame time, so larger values fade faster; at 1 a full fade
        /// takes about one second.
        /// </summary>
        public static float FadeInTime { get; private set; } = 1f;
        public static float FadeOutTime { get; private set; } = 1f;
        #endregion

        #region Events
        public static event Action OnLoadingBegin;
        #endregion

        #region Private Fields
        private bool showed = false;
        private int gapCounter = 0;
        static LoadingScreen Instance;
        #endregion

        #region Static 
        public static bool IsLoading
        {
            get
            {
                return Instance.showed;
            }
        }
        public static void Loading(Func<bool> predicat)
        {
            Loading(null, predicat);
        }
        public static void Loading(Action action, Func<bool> predicat, bool isMES = false)
        {
            TaggedLog.Log(TaggedLog.LogTag.LoadingScreen, "Loading called");

            if (!Instance.showed)
            {
                Instance.Show();
            }
            OnLoadingBegin?.Invoke();
            if (isMES)
                SoundManager.PlaySound("FONDU-MES");
            else
                SoundManager.PlaySound("FONDU-SIMPLE");
            // add predicat to the list
            Predicats.Add(predicat);
            if (action != null)
            {
                // While not yet opaque the action is queued and run by Update after the fade-in;
                // once opaque it runs at once.
                if (Instance?.CanvasGroup.alpha < 1)
                {
                    Actions.Add(action);
                    return;
                }
                action();
            }
        }
        #endregion

        #region Inspector Methods

        private void Awake()
        {
            // check for instances
            if (Instance != null)
            {
                // A second copy destroys itself, so the first instance keeps its state and static
                // references.
                Destroy(gameObject);
                return;
            }

            Canvas canvas = transform.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.sortingOrder = Parameters.UISortOrder.LoadingScreen;
            }
            Hide();
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }

        private void Update()
        {
            // Fade In -> Faire apparaitre l'interface de chargement
            if (showed && CanvasGroup.alpha < 1)
            {
                // While fading in, Update returns here, so actions and predicates wait until the
                // overlay is opaque; a predicate already true when Loading is called still sees a
                // full fade-in.
                CanvasGroup.alpha += Time.deltaTime * FadeInTime;
                if (CanvasGroup.alpha >= 1)
                {
                    CanvasGroup.alpha = 1;
                    LoadingImage.SetActive(true);
                    SoundManager.DisableSounds();
                }
                return;
            }

            // Fade Out -> Faire disparaitre l'interface de chargement
            if (!showed && CanvasGroup.alpha > 0)
            {
                // After each Hide, gapLimit frames, 15 here, pass before the alpha starts falling.
                if (gapCounter < gapLimit)
                {
                    gapCounter++;
                }
                else
                {
                    if (LoadingImage.activeSelf)
                    {
                        LoadingImage.SetActive(false);
                    }
                    CanvasGroup.alpha -= Time.deltaTime * FadeOutTime;

                    if (CanvasGroup.alpha <= 0)
                    {
                        CanvasGroup.alpha = 0;
                        CanvasGroup.blocksRaycasts = false;
                        SoundManager.EnableSounds();
                    }
                }
            }

            // Call actions if fade in is complete
            for (int i = 0; i < Actions.Count; i++)
            {
                if (Actions[i] != null)
                {
                    Actions[i]();
                }
            }
            // Each queued action runs once and the queue is then emptied.
            Actions.Clear();

            // Check predicats to hide the loading screen if conditions are met
            for (int i = Predicats.Count - 1; i >= 0; --i)
            {
                if (Predicats[i] == null || Predicats[i]())
                {
                    Predicats.RemoveAt(i);
                }
            }
            // showed is checked so Hide and its listeners run once per loading, not on every
            // frame.
            if (Predicats.Count == 0 && showed)
            {
                Hide();
            }
        }

        private void Show()
        {
            showed = true;
            // The player is handed a condition that turns true once this overlay is hidden.
            Veldador.Player.VeldadorPlayer.Instance.TakeFocusOnInput(() => !showed);
            CanvasGroup.blocksRaycasts = true;
        }

        private void Hide()
        {
            showed = false;
            gapCounter = 0;
            for (int i = 0; i < OnHide.Count; i++)
            {
                if (OnHide[i] != null)
                {
                    OnHide[i]();
                }
            }
            // Listeners run once and are removed.
            OnHide.Clear();
        }
        #endregion
        static System.Collections.Generic.List<Func<bool>> Predicats = new System.Collections.Generic.List<Func<bool>>();
        static System.Collections.Generic.List<Action> Actions = new System.Collections.Generic.List<Action>();
        static System.Collections.Generic.List<Action> OnHide = new System.Collections.Generic.List<Action>();

        public static void AddListenerOnHide(Action listener)
        {
            if (Instance.showed)
            {
                OnHide.Add(listener);
            }
            else
            {
                // When nothing is loading, the listener runs right away instead of waiting for a
                // Hide.
                listener?.Invoke();
            }
        }

        private int gapLimit = 15;
    }
}
