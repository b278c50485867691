/*
 * Drives a full-screen black fader through a lazily created singleton. Init builds an Image under
 * the seventh child of the 720p canvas, and Update moves its alpha toward 1 (Out) or 0 (In) at
 * Speed per second. FadeOut and FadeIn set the state, speed and completion callback; FadeOut
 * chains callbacks when an Out is already running, and FadeIn waits through a GameManager
 * coroutine for a running Out to finish. On completion OnEnd runs the callback once, delayed one
 * second for loading fades, and a finished fade-in destroys the fader through StopFading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;

namespace IXMETEC.UI
{
    /// <summary>
    /// Fade In/Out between scenes
    /// </summary>
    public class SceneTransition : MonoBehaviour
    {
        private enum State
        {
            None,
            Out, // Fading 0 -> 1
            In, // Fading 1 --> 0
        }

        [SerializeField] private Image FadeImage;
        
        private static SceneTransition Instance;
        private State m_State;
        
        /// <summary>
        /// Alpha change per second: Speed 2 takes 0.5 seconds from clear to black.
        /// </summary>
        private float Speed;
        private float _FaderCursor;
        private float FaderCursor
        {
            set
            {
                // Each write also sets the image to black at this alpha; Update can push it
                // slightly past 0 or 1 on the last frame.
                _FaderCursor = value;
                if (Instance != null && Instance.FadeImage != null)
                    Instance.FadeImage.color = new Color(0, 0, 0, value);
            }
            get { return _FaderCursor; }
        }

        private Action m_OnEnd;
        private bool isLoading;

        public static void FadeIn(float speed)
        {
            // FadeIn(speed) resolves to this overload, which passes StopFading as the callback.
            FadeIn(speed, StopFading);
        }
        public static void FadeIn(float speed, Action onEnd = null)
        {
            if (Instance == null)
            {
                Init();
            }

            // A fade-in requested in the same frame as a FadeOut is ignored, so the fade-out is
            // not overridden.
            if (Instance.FrameCount == Time.frameCount)
            {
                return;
            }
            switch (Instance.m_State)
            {
                case State.None:
                case State.Out:
                    // Started on GameManager so the wait does not depend on the fader's own
                    // object; this also covers None, where the fader jumps to black first.
                    GameManager.Instance.StartCoroutine(Waiting_FadeIn(speed, onEnd));
                    return;
            }
            // Only State.In reaches here: the running fade-in's pending callback runs now, before
            // it is replaced.
            Instance.OnEnd();
            
            if (!Instance.enabled)
            {
                Debug.Log("[SceneTrasition] Not Enabled (why ?)");
                if (onEnd != null)
                {
                    Instance.m_State = State.None;
                    onEnd();
                }
                return;
            }
            Instance.m_OnEnd = onEnd;
            Instance.Speed = speed;
            Instance.m_State = State.In;
        }

        private static async Task WaitLoading()
        {
            while (GameManager.Instance.IsLoading)
            {
                await Task.Delay(100);
            }
        }

        //This is a coroutine, to be run with StartCoroutine to ensure smooth fading
        static IEnumerator Waiting_FadeIn(float speed, Action onEnd)
        {
            // Waits a frame at a time; when the fade-out ends, its callback has already run before
            // the fade-in starts.
            while (Instance.m_State == State.Out)
            {
                yield return 0;
            }
            
            // Starting from 1 makes the fade-in begin fully black, even when called from None.
            Instance.FaderCursor = 1;
            Instance.m_OnEnd = onEnd;
            Instance.Speed = speed;
            Instance.m_State = State.In;

        }
        
        public static void FadeOut(float speed, bool stopFadingOnEnd = false)
        {
            // With stopFadingOnEnd, the callback is StopFading, and because Out ends with the
            // state None, it destroys the fader once black is reached.
            FadeOut(speed, stopFadingOnEnd ? new Action(StopFading) : null, false);
        }
        public static void FadeOut(float speed, Action onEnd, bool isLoading = false)
        {
            if (Instance == null)
            {
                Init();
            }

            // Recorded for FadeIn's same-frame check.
            Instance.FrameCount = Time.frameCount;
            Instance.isLoading = isLoading;
            switch (Instance.m_State)
            {
                case State.None:
                    
                    break;
                // A fade-in still running has its pending callback run now, before it is replaced.
                case State.In:
                    Instance.OnEnd();
                    break;
                case State.Out:
                    Action oldOnEnd = Instance.m_OnEnd;
                    Action newOnEnd = onEnd;
                    // For example FadeOut(a) then FadeOut(b) before black is reached runs a then b
                    // once, while the newer speed applies.
                    onEnd = delegate()
                    {
                        if (oldOnEnd != null)
                        {
                            oldOnEnd();
                        }
                        if (newOnEnd != null)
                        {
                            newOnEnd();
                        }
                    };
                    break;
            }
            // The alpha is not reset, so a fade-out started during a fade-in darkens from the
            // current alpha.
            Instance.m_OnEnd = onEnd;
            Instance.Speed = speed;
            Instance.m_State = State.Out;
        }
        
        //This is a coroutine, to be run with StartCoroutine to ensure smooth fading
        static IEnumerator Waiting_FadeOut(float speed, Action onEnd)
        {
            while (Instance.m_State == State.In)
            {
                yield return 0;
            }

            Instance.FaderCursor = 0;
            Instance.m_OnEnd = onEnd;
            Instance.Speed = speed;
            Instance.m_State = State.Out;

        }

        /// <summary>
        /// After destruction, the next fade rebuilds the fader through Init. A fade still running
        /// (a pending callback run early) keeps the fader.
        /// </summary>
        public static void StopFading()
        {
            if (Instance != null && Instance.m_State == State.None)
            {
                Destroy(Instance.gameObject);
            }
        }

        private static void Init()
        {
            // The canvas needs at least seven children; the fader sits under the seventh, sized
            // 1280 by 720 and centered.
            Transform layerTransOver = Canvas720p.Get().GetChild(6);
            GameObject faderObject = new GameObject("Fade");
            faderObject.transform.SetParent(layerTransOver, false);
            RectTransform rectTrans = faderObject.AddComponent<RectTransform>();
            rectTrans.sizeDelta = new Vector2(1280,720);
            rectTrans.pivot = new Vector2(0.5f, 0.5f);
            rectTrans.localPosition = Vector3.zero;
            Instance = faderObject.AddComponent<SceneTransition>();
            Instance.FadeImage = faderObject.AddComponent<Image>();
            Instance.FaderCursor = 0;
        }

        void Update()
        {
            switch (m_State)
            {
                case State.None:
                    break;

                case State.In:
                    FaderCursor -= Speed * Time.deltaTime;
                    if (FaderCursor <= 0)
                    {
                        // The state is set to None before the callback, so a fade the callback
                        // starts is not overwritten, and StopFading then leaves the fader in
                        // place.
                        Instance.m_State = State.None;
                        OnEnd();
                        StopFading();
                    }
                    break;

                case State.Out:
                    FaderCursor += Speed * Time.deltaTime;
                    if (FaderCursor >= 1)
                    {
                        // A finished fade-out stays black and keeps the fader until a fade-in or
                        // StopFading.
                        Instance.m_State = State.None;
                        OnEnd();
                    }
                    break;
            }
        }

        private void OnEnd()
        {
            if (m_OnEnd != null)
            {
                try
                {
                    if (isLoading)
                    {
                        // The delayed callback runs later in WaitThenExec, outside this try, so
                        // its exceptions are not caught here.
                        GameManager.Instance.StartCoroutine(WaitThenExec(m_OnEnd));
                        m_OnEnd = null; 
                    }
                    else
                    {
                        // Cleared before it runs, so it runs at most once, even if it throws, and a
                        // fade that it starts keeps its own callback.
                        Action onEnd = m_OnEnd;
                        m_OnEnd = null; 
                        onEnd();
                    }

                }
                catch (Exception e)
                {
                    Debug.LogError("[Loading Scene] Error in the final callback of the loading" + e);
                }
            }
        }

        IEnumerator WaitThenExec(Action onEnd)
        {
            yield return new WaitForSeconds(1f);
            if(onEnd != null)
                onEnd();
        }
        /// <summary>
        /// -1 never equals Time.frameCount, so FadeIn is not blocked before any FadeOut has run.
        /// </summary>
        private int FrameCount = -1;
    }
}
