/*
 * Counts down from a number of seconds while the component is enabled, using either Unity's frame
 * time or wall-clock time, and pushes the remaining and total seconds to an optional ITimerUI
 * every frame. Callers can register end callbacks and one-shot listeners keyed by seconds left.
 * The listener with the largest key is tracked as the next one to fire, because the counter only
 * decreases. A run ends when the counter reaches zero, on ForceEnd, or on Cancel, which skips the
 * callbacks. Ending clears the listeners, so each run registers its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXMETEC.UI
{
    public class Timer : MonoBehaviour
    {
        [SerializeField] GameObject m_TimerUI;

        ITimerUI m_Timer;
        List<Action> OnEndTimer;
        Dictionary<int, Action> TimeListeners;
        /// <summary>
        /// Key of the next listener to fire, or -1 when none is pending.
        /// </summary>
        int NextListener = -1;

        bool m_IsRunning;

        float m_TotalSeconds;
        float counter;

        bool TrueTime;
        DateTime lastDateTime;

        void Awake()
        {
            // Update runs only while the component is enabled, so the count stays idle until
            // StartTimer enables it.
            enabled = false;

            OnEndTimer = new List<Action>();
            TimeListeners = new Dictionary<int, Action>();

            if (m_TimerUI != null)
            {
                m_Timer = m_TimerUI.GetComponent<ITimerUI>();
            }
        }

        void Update()
        {
            if (TrueTime)
            {
                // Wall-clock mode measures real elapsed time and ignores Time.timeScale, unlike
                // Time.deltaTime.
                counter -= (float)(DateTime.Now - lastDateTime).TotalSeconds;
                lastDateTime = DateTime.Now;
            }
            else
            {
                counter -= Time.deltaTime;
            }

            SetTimerUI();

            // At most one listener fires per frame. If the counter drops from 31 to 9 in one frame
            // with listeners at 30 and 10, the listener at 30 fires now and the one at 10 fires
            // next frame.
            if (NextListener != -1 && counter <= NextListener)
            {
                TriggerTimeListener(NextListener);
            }

            if (counter <= 0)
            {
                EndTimer();
            }
        }

        public void StartTimer(int seconds, bool trueTime = false)
        {
            // A start while a run is active is ignored; Cancel or ForceEnd must come first.
            if (m_IsRunning)
                return;

            TrueTime = trueTime;
            if (trueTime)
            {
                lastDateTime = DateTime.Now;
            }

            // reset a counter
            m_IsRunning = true;
            enabled = true;

            UIEnabled(true);

            // The total is kept so the UI can show the fraction of time left.
            m_TotalSeconds = counter = seconds;
        }

        public void Pause()
        {
            // Disabling the component stops Update, which freezes the counter.
            if (m_IsRunning)
                enabled = false;
        }

        public void Resume()
        {
            if (m_IsRunning)
                enabled = true;
        }

        public void ForceEnd()
        {
            EndTimer();
        }

        public void Cancel()
        {
            EndTimer(false);
        }

        public void AddOnEndTimer(Action listener)
        {
            if (listener == null)
                return;

            OnEndTimer.Add(listener);
        }

        public void AddTimeListener(int secondsLeft, Action listener)
        {
            if (secondsLeft <= 0)
                return;

            // The largest key is kept as next: adding 10 and then 30 leaves NextListener at 30.
            if (NextListener < secondsLeft || NextListener == -1)
                NextListener = secondsLeft;

            // Dictionary.Add throws when the same number of seconds is registered twice.
            TimeListeners.Add(secondsLeft, listener);
        }

        void SetTimerUI()
        {
            if (m_Timer != null)
            {
                m_Timer.SetSeconds(counter, m_TotalSeconds);
            }
        }

        void EndTimer(bool callback = true, bool hide = true)
        {
            // Ending while idle only discards the registered end callbacks.
            if (!m_IsRunning)
            {
                OnEndTimer.Clear();
                return;
            }

            enabled = false;
            m_IsRunning = false;
            // The time listeners belong to this run: the next one adds its own.
            TimeListeners.Clear();
            NextListener = -1;

            // With hide left at true, the UI is asked to hide; TimerUI may refuse.
            UIEnabled(!hide);

            // Callbacks run from a copy, after the run state is reset, so a callback can register
            // new end callbacks or start a new run without affecting this loop.
            var temp = new List<Action>(OnEndTimer);
            OnEndTimer.Clear();

            if (callback)
                foreach (var callbackFunc in temp)
                    callbackFunc.Invoke();
        }

        void TriggerTimeListener(int timeKey)
        {
            // Fires the current NextListener and removes it, then scans the remaining keys for the
            // largest one to become the next.
            TimeListeners[NextListener].Invoke();
            TimeListeners.Remove(NextListener);

            NextListener = -1;

            foreach (var timeListener in TimeListeners.Keys)
            {
                if (timeListener > NextListener || NextListener == -1)
                    NextListener = timeListener;
            }
        }

        void UIEnabled(bool enable)
        {
            if (m_Timer == null)
                return;

            if (enable)
                m_Timer.ShowUI();
            else
                m_Timer.HideUI();
        }

    }
}
