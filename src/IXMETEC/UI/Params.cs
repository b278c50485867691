/*
 * Builds a settings panel in which the mute and subtitle toggles write to GameSettings at once.
 * Resolution, screen mode and session mode choices are only queued as actions in settingChanges.
 * ValidateChanges runs every queued action, calls InitAll to rebuild the queue and resync the
 * controls, then sends the Phone back to its home screen. A hidden session-mode dropdown appears
 * when the Necronomicon component raises OnCode. Disabling the panel applies a session-mode change
 * to the course and scenario runners.
 */
using System;
using System.Collections.Generic;
using Veldador.Debugage;
using Veldador.Runner;
using Veldador.Tools;
using TMPro;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class Params : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown Resolution = null;
        [SerializeField] private TMP_Dropdown FullScreen = null;
        [SerializeField] private Toggle MuteGame = null;
        [SerializeField] private Toggle Subtitles = null;
        [Header("Hidden Params")]
        [SerializeField] private GameObject HiddenParameters = null;
        [SerializeField] private TMP_Dropdown SessionMode = null;

        [SerializeField] private Veldador.Tools.Necronomicon Necronomicon = null;
        [Space]
        [SerializeField] private Button ValidateButton = null;
        private int PreviousSessionMode;
        /// <summary>
        /// Splits option labels shaped like "1920x1080" into a width part and a height part.
        /// </summary>
        private readonly char[] ResolutionSeparator = new char[]{'x'};
        /// <summary>
        /// Keyed by setting, so picking the same dropdown several times before validating keeps
        /// only the latest choice.
        /// </summary>
        private Dictionary<ParamType, Action> settingChanges;

        public enum ParamType
        {
            RESOLUTION,
            SCREENMODE,
            SESSIONMODE
        }

        #region private methods
        private void Awake() {
            InitAll();
            ValidateButton.onClick.AddListener(ValidateChanges);
            Necronomicon.Secret = "gardiens";
            Necronomicon.TimeOut = 1.0f;
            // OnCode only reveals the hidden panel; OnDisable hides it again unless
            // DebugageManager.IsOn.
            Necronomicon.OnCode += () => HiddenParameters.SetActive(true);
        }
        
        private void InitAll()
        {
            // A fresh dictionary drops the actions already applied, so a second validation does
            // not replay them.
            settingChanges = new Dictionary<ParamType, Action>();
            InitResolution();
            InitFullScreen();
            InitMuteGame();
            InitSubtitles();
            InitSessionMode();
        }

        private void OnDisable()
        {
            // Runs on each close of the panel. Dropdown value 0 restarts the course; any other
            // value force-ends both the course and the scenario. PreviousSessionMode starts at 0,
            // so the first close with value 1 counts as a change.
            if (PreviousSessionMode != SessionMode.value)
            {
                PreviousSessionMode = SessionMode.value;
                if (SessionMode.value == 0) 
                    CourseRunner.Restart();
                else
                {
                    CourseRunner.ForceEnd();
                    ScenarioRunner.ForceEnd();
                }
            }

            // Hides the hidden parameters again unless the debug manager is on, and stops the code
            // listener.
            HiddenParameters.SetActive(DebugageManager.IsOn);
            Necronomicon.Stop();
        }

        private void InitResolution()
        {
            // Seeds PlayerPrefs with the current screen size when either key is missing or holds
            // zero or less. This gives SetFullScreen a stored size to reuse.
            bool needSavingResolution = !PlayerPrefs.HasKey("Resolution_width") || !PlayerPrefs.HasKey("Resolution_height") || PlayerPrefs.GetInt("Resolution_width") <= 0 || PlayerPrefs.GetInt("Resolution_height") <= 0;
            if( needSavingResolution )
            {
                PlayerPrefs.SetInt( "Resolution_width" , Screen.width ) ;
                PlayerPrefs.SetInt( "Resolution_height" , Screen.height ) ;
            }

            Resolution.onValueChanged.AddListener(SetResolution);

            int index = 0;
            // Selects the option whose label exactly matches the current screen, e.g. "1280x720".
            // Setting the value can fire SetResolution, which only queues an action. With no
            // match, the dropdown keeps its value.
            foreach(var resolution in Resolution.options)
            {
                if(resolution.text == Screen.width.ToString() + "x" + Screen.height.ToString())
                {
                    Resolution.value = index;
                    return;
                }
                index++;
            }
        }

        private void SetResolution(int index)
        {
            string[] sizeParts = Resolution.options[index].text.Split(ResolutionSeparator);
            // Labels that do not split into exactly two parts are ignored. An unparsable part
            // leaves width or height at 0, which the next check rejects; e.g. "1920x" splits into
            // "1920" and "", and queues nothing.
            if (sizeParts == null || sizeParts.Length != 2)
            {
                return;
            }
            
            int.TryParse(sizeParts[0], out var width);
            int.TryParse(sizeParts[1], out var height);
            
            if (width <= 0 || height <= 0)
            {
                return;
            }
            
            // The lambda captures width and height, so validation applies the size picked at
            // selection time.
            settingChanges[ParamType.RESOLUTION] = () =>
            {
                // PlayerPrefs pour sauvegarder le paramètre entre deux lancements du jeu
                PlayerPrefs.SetInt( "Resolution_width" , width ) ;
                PlayerPrefs.SetInt( "Resolution_height" , height ) ;
                // Applique le paramètre immédiatement, avec fullscreen déjà défini une fois
                bool isFullScreen = (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)?true:false;
                Screen.SetResolution( width , height , (isFullScreen) ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed );
            };
        }

        private void InitFullScreen()
        {
            // Option 0 means exclusive fullscreen and option 1 means windowed; any other current
            // mode shows as windowed.
            if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
                FullScreen.value = 0;
            else
                FullScreen.value = 1;
            FullScreen.onValueChanged.AddListener(SetFullScreen);
        }

        private void SetFullScreen(int index)
        {
            // Reads the stored size when the action runs, not when it is queued. If the resolution
            // action ran earlier in the same validation, its new size is used here.
            settingChanges[ParamType.SCREENMODE] = () =>
            {
                int width = PlayerPrefs.GetInt("Resolution_width");
                int height = PlayerPrefs.GetInt("Resolution_height");
                // Handles PlayerPrefs not being set properly
                if (width <= 0) width = Screen.width;
                if (height <= 0) height = Screen.height;
                // Indices other than 0 and 1 leave the screen unchanged.
                if (index == 0) Screen.SetResolution(width, height, FullScreenMode.ExclusiveFullScreen);
                else if (index == 1) Screen.SetResolution(width, height, FullScreenMode.Windowed);
            };
        }

        private void InitMuteGame()
        {
            MuteGame.isOn = Veldador.Settings.GameSettings.IsGameMuted;
            MuteGame.onValueChanged.AddListener(MuteChanged);
        }

        /// <summary>
        /// Mute and subtitles skip the validate step and take effect as soon as they are toggled.
        /// </summary>
        private void MuteChanged(bool isMuted)
        {
            Veldador.Settings.GameSettings.IsGameMuted = isMuted;
        }

        private void InitSubtitles()
        {
            Subtitles.isOn = Veldador.Settings.GameSettings.AreSubtitlesEnabled;
            Subtitles.onValueChanged.AddListener(SubtitlesChanged);
        }

        private void SubtitlesChanged(bool enabled)
        {
            Veldador.Settings.GameSettings.AreSubtitlesEnabled = enabled;
        }

        private void InitSessionMode()
        {
            // Dropdown index 0 stands for a hidden debug manager and index 1 for a shown one.
            SessionMode.value = DebugageManager.IsOn ? 1 : 0;
            SessionMode.onValueChanged.AddListener(SetSessionMode);
        }

        private void SetSessionMode(int index)
        {
            settingChanges[ParamType.SESSIONMODE] = () =>
            {
                if (index == 0) DebugageManager.Hide();
                else DebugageManager.Show();
            };
        }
        #endregion
        
        #region public methods
        /// <summary>
        /// Actions must run before InitAll, because InitAll replaces the dictionary that holds
        /// them.
        /// </summary>
        public void ValidateChanges()
        {
            ApplyChanges();
            InitAll();
            Phone.Instance.ReturnToHome();
        }

        private void ApplyChanges()
        {
            // Null actions are skipped. The dictionary's iteration order decides which of the
            // resolution and screen-mode actions runs first.
            foreach (var kvp in settingChanges)
                kvp.Value?.Invoke();
        }
        #endregion
    }
}
