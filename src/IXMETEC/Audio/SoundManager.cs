/*
 * Plays named sound effects through one persistent manager, with clips loaded once from Resources.
 * The first access to Instance, or the first SoundManager to wake, becomes the instance and
 * survives scene loads. It loads every clip under Audio/SoundEffects into a dictionary keyed by
 * name; any later copy destroys itself. Playback starts disabled, so EnableSounds must run before
 * PlaySound returns anything but null. Each sound gets its own 2D AudioSource on the manager's
 * GameObject, and a coroutine destroys that source once it stops or the caller's stop condition
 * turns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.XR;

namespace IXMETEC.Audio
{
    public class SoundManager : MonoBehaviour
    {
        private static SoundManager _instance;
        public static SoundManager Instance
        {
            get
            {
                // Creating the GameObject here runs Awake inside AddComponent, which already sets
                // _instance, loads the clips and marks the object DontDestroyOnLoad.
                if (_instance == null)
                {
                    var obj = new GameObject("SoundManager");
                    _instance = obj.AddComponent<SoundManager>();
                }
                return _instance;
            }
        }

        public Dictionary<string, AudioClip> audioList;

        /// <summary>
        /// Holds the sources that are still playing; PlaySoundSelf relies on the newest one being
        /// last.
        /// </summary>
        public List<AudioSource> audioSourceList;
        private AudioMixerGroup mixerGroup;

        private string path;

        private bool playSounds = true;

        private void Awake()
        {
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            DontDestroyOnLoad(gameObject);

            // Sounds stay muted until EnableSounds runs; meanwhile PlaySound returns null and logs
            // no warning.
            playSounds = false;

            path = "Audio/SoundEffects";
            LoadAllAudio();
            audioSourceList = new List<AudioSource>();
        }

        private void LoadAllAudio()
        {
            audioList = new Dictionary<string, AudioClip>();

            try
            {
                // ToDictionary throws when two clips share a name; the exception is logged and
                // audioList stays the empty dictionary made above, so the error below also fires.
                audioList = Resources.LoadAll<AudioClip>(path).ToDictionary(clip => clip.name);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            if (audioList.Count == 0)
            {
                TaggedLog.LogError(TaggedLog.LogTag.Audio, "No audioclip found inside " + path);
            }

            AudioMixer mixer = Resources.Load<AudioMixer>("Audio/MainMixer");
            // Without the mixer, mixerGroup stays null and new sources get no output group.
            if (mixer != null)
            {
                mixerGroup = mixer.FindMatchingGroups("Ambiance")[0];
            }
        }

        /// <summary>
        /// Play a sound effect
        /// </summary>
        /// <param name="soundName">sound name</param>
        public static AudioSource PlaySound(string soundName, float volume = 1, Func<bool> prematureStop = null)
        {
            if (Instance != null)
                return Instance.PlaySoundSelf(soundName, volume, prematureStop);
            return null;
        }

        private AudioSource PlaySoundSelf(string soundName, float volume = 1, Func<bool> prematureStop = null)
        {
            if (playSounds)
            {
                if (audioList.ContainsKey(soundName) && audioList[soundName] != null)
                {
                    CreateAudioSource();
                    var source = audioSourceList.Last();
                    // On baisse un peu car trop fort x)
                    AdjustSongAudio(source, soundName);
                    // Example: OBJECT-ON at volume 0.3 plays at 0.4 × 0.3 = 0.12, while a name
                    // with no case keeps the AudioSource default of 1 and plays at 0.3.
                    source.volume *= volume;
                    source.PlayOneShot(audioList[soundName]);
                    StartCoroutine(AfterSoundStop(source, audioList[soundName], prematureStop));
                    return source;
                }
                else
                {
                    TaggedLog.LogWarning(TaggedLog.LogTag.Audio, "Audio not found inside " + path + "/" + soundName);
                }
            }
            return null;
        }

        private void AdjustSongAudio(AudioSource source, string soundName)
        {
            // Only these two names are adjusted. Every other sound keeps the source's default
            // volume, before the volume asked for scales it.
            switch (soundName)
            {
                case "OBJECT-ON":
                    source.volume = 0.4f;
                    break;

                case "OBJECT-OFF":
                    source.volume = 0.2f;
                    break;
            }
        }

        /// <summary>
        /// Enable all sounds
        /// </summary>
        public static void EnableSounds()
        {
            if (Instance == null)
                return;
            Instance.playSounds = true;
        }

        /// <summary>
        /// Disable all sounds
        /// </summary>
        public static void DisableSounds()
        {
            if (Instance == null)
                return;
            Instance.playSounds = false;
        }

        private IEnumerator AfterSoundStop(AudioSource source, AudioClip clip, Func<bool> prematureStop = null)
        {
            var begin = DateTime.Now;
            // Polls once per frame. A true prematureStop ends the wait while the clip may still be
            // playing, and destroying the source below cuts it off.
            while(source != null && source.isPlaying)
            {
                if (prematureStop != null && prematureStop())
                    break;
                yield return 0;
            }
            audioSourceList.Remove(source);
            Destroy(source);
        }

        private void CreateAudioSource()
        {
            // Each call adds a new component, so overlapping sounds each keep their own volume and
            // lifetime.
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.outputAudioMixerGroup = mixerGroup;
            source.spatialBlend = 0; // on force la 2D
            source.spatialize = false;
            audioSourceList.Add(source);
        }
    }

    public class SoundManagerProxy : MonoBehaviour
    {
        public void PlaySound(string soundName)
        {
            // Instance method with one string argument that always plays at volume 0.3.
            SoundManager.PlaySound(soundName, 0.3f);
        }
    }
}
