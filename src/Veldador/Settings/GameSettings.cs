/*
 * Stores the mute and subtitle choices in PlayerPrefs as 0 or 1. Mute is applied to
 * AudioListener.volume by both runtime-initialize hooks and again each time IsGameMuted is set.
 */
using UnityEngine;

namespace Veldador.Settings
{
    public static class GameSettings
    {
        [RuntimeInitializeOnLoadMethod]
        private static void Init()
        {
            AudioListener.volume = IsGameMuted ? 0f : 1f;
        }

        public static bool AreSubtitlesEnabled
        {
            get
            {
                // Reading an unset key first writes the default 0 (off), so later reads find it
                // stored.
                if (!PlayerPrefs.HasKey("Subtitles on videos"))
                {
                    PlayerPrefs.SetInt("Subtitles on videos", 0);
                }
                return PlayerPrefs.GetInt("Subtitles on videos") == 1;
            }
            set
            {
                 PlayerPrefs.SetInt("Subtitles on videos", value? 1 : 0);
            }
        }

        /* Regular */

        public static bool IsGameMuted
        {
            get
            {
                if (!PlayerPrefs.HasKey("Game Muted"))
                {
                    PlayerPrefs.SetInt("Game Muted", 0);
                }

                return PlayerPrefs.GetInt("Game Muted") == 1;
            }
            set
            {
                PlayerPrefs.SetInt("Game Muted", value ? 1 : 0);
                // Setting the value also applies it to the global listener volume, so a change is
                // heard at once without a reload.
                AudioListener.volume = value ? 0f : 1f;
            }
        }
        /* Load */

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Awake()
        {
            AudioListener.volume = IsGameMuted ? 0f : 1f;
        }

    }
}
