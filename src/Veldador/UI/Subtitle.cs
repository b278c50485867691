/*
 * Shows timed SRT subtitle lines in one persistent text panel. One path fetches raw SRT for a
 * SubtitleData, finds the character's audio player, loads and plays the clip, then follows the
 * clip's playback time and settles a promise. The other path takes raw SRT with a timer and an
 * optional length, and only runs when subtitles are enabled in the settings. Both end in a loop
 * that reads the timer every 50 ms and writes the entry covering that time. Hide blanks the panel
 * and ends runs that have no fixed length.
 */
using Veldador.Modele;
using RSG;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TMPro;
using IXMETEC.Media;
using IXMETEC.Tools;
using IXMETEC.Tools.Signal;
using UnityEngine;

namespace Veldador.UI
{
    public class Subtitle : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; later copies destroy themselves, so every static call
        /// reaches this one.
        /// </summary>
        private static Subtitle Instance;
        [SerializeField] private CanvasGroup CanvasGroup;
        [SerializeField] private TextMeshProUGUI Text;
        /// <summary>
        /// Cleared by Hide only, so lines without a fixed length go on through the gaps between them.
        /// </summary>
        private bool Running;

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // The panel starts invisible.
            Hide();
        }

        /// <summary>
        /// The promise is settled by StartSubtitle once the lines finish, or rejected when the
        /// character or its player is missing or the clip fails to load.
        /// </summary>
        public static Promise Display(SubtitleData sub)
        {
            Promise promise = new Promise();
            // Parsing and playback wait until the raw SRT arrives; the promise returned below is
            // the one StartSubtitle settles.
            sub.GetRawSrt().Then(rawSrt =>
            {                
                SrtData srt = SrtData.Parse(rawSrt);
                Instance.StartSubtitle(sub, srt, promise);
            });

            return promise;
        }

        /// <summary>
        /// timeLength of -1 means no fixed length: the lines run until Hide is called.
        /// </summary>
        public static void Display(string rawSrt, Func<float> timer, float timeLength = -1)
        {
            if (!Settings.GameSettings.AreSubtitlesEnabled)
                return;

            SrtData srt = SrtData.Parse(rawSrt);

            Instance.StartSubtitle(srt, timer, timeLength);
        }

        private async void StartSubtitle(SubtitleData sub, SrtData srt, Promise promise)
        {
            if (sub.Character == null || string.IsNullOrWhiteSpace(sub.Character.Name))
            {
                await Task.Delay(1); // Promise reject will fire Then, doesn't work if done instantly
                promise.Reject(new Exception("No valid character"));
                return;
            }

            AudioSource audioSource = AudioPlayer.GetPlayer(sub.Character.Name);
            if (audioSource == null)
            {
                TaggedLog.LogError(TaggedLog.LogTag.Scenario, $"Subtitle : Character's name isn't valid (name : {sub.Character.Name})");
                await Task.Delay(1); // Promise reject will fire Then, doesn't work if done instantly
                promise.Reject(new Exception($"Character not found (name : {sub.Character.Name})"));
                return;
            }

            Utilities.HTTPGetAudioClip(sub.Media.FullPath).Then(audioClip =>
            {
                // The signal is sent once the clip has loaded and before playback begins.
                SignalManager.SendSignal("WaitLoading_" + sub.Media.SubtitlesPath);
                audioSource.clip = audioClip;
                audioSource.Play();
                // The timer reads the audio source's position and the length is the clip's, so the
                // lines stop just before the clip ends.
                StartSubtitle(srt, () => { return audioSource.time; }, audioClip.length, promise);
            }).Catch(error =>
            {
                TaggedLog.LogError(TaggedLog.LogTag.Scenario, "Failed to play audio subtitle");
                promise.Reject(error);
            });
        }

        private async void StartSubtitle(SrtData srt, Func<float> timer, float timeLength, Promise promise = null)
        {
            // With no entries the panel hides and the promise resolves at once.
            if (srt.Entries == null || srt.Entries.Count == 0)
            {
                Hide();

                if (promise != null)
                    promise.Resolve();
                return;
            }

            int currentEntry = 0;

            float time = timer();

            Show();
            Running = true;
            // With a length of 12 the loop runs while the time is below 11.9. With -1 it runs
            // until Hide clears Running.
            while ((timeLength == -1 && Running) || (timeLength != -1 && time < timeLength - 0.1f))
            {
                SrtData.SubtitleEntry entry = srt.Entries[currentEntry];
                if (!IsEntryTimeValid(entry, time))
                {
                    // Try again for every subtitle entry before hiding text
                    entry = null;
                    // With 3 entries and currentEntry 2, i goes 3 and 4, which map to indices 0
                    // and 1, so every other entry is checked once.
                    for (int i = currentEntry + 1; i < currentEntry + srt.Entries.Count; i++)
                    {
                        int index = i;
                        if (index >= srt.Entries.Count)
                            index -= srt.Entries.Count; // Loop back to 0 if needed
                        if (IsEntryTimeValid(srt.Entries[index], time))
                        {
                            currentEntry = index;
                            entry = srt.Entries[index];
                            break;
                        }
                    }
                }

                // If no entry covers the time, the empty text hides the panel during the gap; the
                // next matching entry shows it again.
                if (entry != null)
                {
                    Display(entry.Text);
                }
                else
                    Display("");

                // The time is read again after each 50 ms wait, so a line change shows up at most
                // about that late.
                await Task.Delay(50);
                time = timer();
            }

            Hide();
            if (promise != null)
                promise.Resolve();
        }

        private bool IsEntryTimeValid(SrtData.SubtitleEntry entry, float time)
        {
            // The start is inclusive and the end exclusive: an entry from 1.0 to 2.5 covers 1.0
            // but not 2.5.
            return entry.StartTime.TotalSeconds <= time && entry.EndTime.TotalSeconds > time;
        }

        public static void Display(string text)
        {
            // Blank text only sets the alpha to 0 and leaves Running as it is, so an open-ended
            // loop keeps going.
            if (string.IsNullOrWhiteSpace(text))
            {
                Instance.CanvasGroup.alpha = 0;
                return;
            }

            Instance.Show();
            text = Utilities.NormalizeString(text);

            // Remove empty lines
            text = Regex.Replace(text, @"^\s*$[\r\n]*", string.Empty, RegexOptions.Multiline);

            // The text is normalised both before and after blank lines are removed.
            Instance.Text.text = Utilities.NormalizeString(text);
        }

        private void Show()
        {
            CanvasGroup.alpha = 1;
        }

        public static void Hide()
        {
            Instance.CanvasGroup.alpha = 0;
            // A loop with a fixed length does not read Running, so only open-ended runs stop here,
            // at their next check.
            Instance.Running = false;
        }

    }
}
