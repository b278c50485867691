/*
 * Provides static logging helpers that prefix each message with its tag in brackets, so
 * Log(LogTag.Audio, "x") prints "[Audio] x". The component holds one Inspector switch per tag, and
 * the first instance becomes a persistent singleton while any later one removes itself.
 * LogTagsDico maps each tag to a function that reads the matching switch. The Log methods here do
 * not consult it and write every message whatever the switches say.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXMETEC.Tools
{
    public class TaggedLog : MonoBehaviour
    {
        #region Singleton
        static TaggedLog Instance;
        #endregion

        [SerializeField] bool Scenario;
        [SerializeField] bool ActionFormat;
        [SerializeField] bool MES;
        [SerializeField] bool Signal;
        [SerializeField] bool Test;
        [SerializeField] bool Token;
        [SerializeField] bool Manager;
        [SerializeField] bool Course;
        [SerializeField] bool WebRequestError;
        [SerializeField] bool LoadingScreen;
        [SerializeField] bool Audio;
        [SerializeField] bool PlaceManager;

        /// <summary>
        /// Static and rebuilt only by the instance that becomes the singleton.
        /// </summary>
        private static Dictionary<LogTag, Func<bool>> LogTagsDico;
        public enum LogTag
        {
            Scenario,
            ActionFormat,
            MES,
            Signal,
            Test,
            Token,
            Manager,
            Course,
            WebRequestError,
            LoadingScreen,
            Audio,
            PlaceManager
        }

        private void Awake()
        {
            if (Instance != null)
            {
                // Removes only this component; the duplicate's GameObject stays.
                Destroy(this);
                return;
            }

            // Each lambda reads Instance when it is called, not when it is built, so it returns
            // false before registration and after the singleton is destroyed. Building the table
            // before Instance is assigned is therefore fine.
            LogTagsDico = new Dictionary<LogTag, Func<bool>>
            {
                { TaggedLog.LogTag.Scenario, () => Instance != null && Instance.Scenario },
                { TaggedLog.LogTag.ActionFormat, () => Instance != null && Instance.ActionFormat },
                { TaggedLog.LogTag.MES,      () => Instance != null && Instance.MES },
                { TaggedLog.LogTag.Signal,   () => Instance != null && Instance.Signal},
                { TaggedLog.LogTag.Test,     () => Instance != null && Instance.Test },
				{ TaggedLog.LogTag.Token,    () => Instance != null && Instance.Token },
                { TaggedLog.LogTag.Manager,  () => Instance != null && Instance.Manager },
                { TaggedLog.LogTag.Course,   () => Instance != null && Instance.Course },
                { TaggedLog.LogTag.WebRequestError, () => Instance != null && Instance.WebRequestError },
				{ TaggedLog.LogTag.LoadingScreen,   () => Instance != null && Instance.LoadingScreen },
                { TaggedLog.LogTag.Audio,           () => Instance != null && Instance.Audio },
                { TaggedLog.LogTag.PlaceManager,    () => Instance != null && Instance.PlaceManager },

			};

            DontDestroyOnLoad(gameObject);
            Instance = this;
        }

        #region Debug.Log override
        /// <summary>
        /// A null str throws NullReferenceException at ToString before anything is logged.
        /// </summary>
        public static void Log(LogTag tag, object str)
        {
            Log(tag, str.ToString());
        }
        public static void Log(LogTag tag, string str)
        {
            Debug.Log($"[{tag}] {str}");
        }

        public static void LogWarning(LogTag tag, object str)
        {
            LogWarning(tag, str.ToString());
        }
        public static void LogWarning(LogTag tag, string str)
        {
            Debug.LogWarning($"[{tag}] {str}");
        }

        public static void LogError(LogTag tag, object str)
        {
            LogError(tag, str.ToString());
        }
        public static void LogError(LogTag tag, string str)
        {
            Debug.LogError($"[{tag}] {str}");
        }
        #endregion
    }
}
