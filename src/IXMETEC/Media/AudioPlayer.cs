/*
 * Keeps a static registry from string IDs to voice players, so other code can fetch an AudioSource
 * by ID through GetPlayer. On Awake each player registers itself if its ID is not blank. It then
 * finds or adds an AudioSource, on the mouth transform (with lip sync) when one is set, otherwise
 * on its own object. Finally it routes that source to the Voice group of the main mixer. Awake,
 * SetID and OnDestroy all edit the same dictionary, so the last player registered under an ID is
 * the one returned.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXMETEC.Media
{
    public class AudioPlayer : MonoBehaviour
    {
        /// <summary>
        /// Shared by every AudioPlayer; each ID maps to at most one player.
        /// </summary>
        static Dictionary<string, AudioPlayer> Players = new Dictionary<string, AudioPlayer>();

        [SerializeField]
        string ID;

        [SerializeField]
        Transform bouche;

        [SerializeField]
        float LipSyncRotationFactor;

        AudioSource Source;
        IXMETEC.Characters.AutoLipSync lipSync;
        private void Awake()
        {
            if (!string.IsNullOrWhiteSpace(ID))
                AddToDico(ID);

            AttachAudioSource();
        }

        void AttachAudioSource()
        {
            if (bouche == null)
            {
                Source = GetComponent<AudioSource>();
                if (Source == null)
                {
                    Source = gameObject.AddComponent<AudioSource>();
                    Source.spatialBlend = 1;
                    Source.playOnAwake = false;
                }

            }
            else
            {
                Source = bouche.GetComponent<AudioSource>();
                if (Source == null)
                {
                    Source = bouche.gameObject.AddComponent<AudioSource>();
                    Source.spatialBlend = 1;
                    Source.playOnAwake = false;
                }

                // Lip sync is set up only on the mouth path. An AutoLipSync already present keeps
                // its own settings; LipSyncRotationFactor is applied only to one added here.
                lipSync = bouche.GetComponent<IXMETEC.Characters.AutoLipSync>();
                if (lipSync == null)
                {
                    lipSync = bouche.gameObject.AddComponent<IXMETEC.Characters.AutoLipSync>();
                    lipSync.coordinateToAffect = IXMETEC.Characters.AutoLipSync.Coord.Z;
                    lipSync.jawBone = bouche;
                    lipSync.rotationFactor = LipSyncRotationFactor;
                }
            }

            UnityEngine.Audio.AudioMixer mixer = Resources.Load<UnityEngine.Audio.AudioMixer>("Audio/MainMixer");
            Source.outputAudioMixerGroup = mixer.FindMatchingGroups("Voice")[0];
        }

        void AddToDico(string id)
        {
            // A later player with the same ID replaces the earlier entry instead of throwing on a
            // duplicate key.
            if (Players.ContainsKey(id))
                Players[id] = this;
            else
                Players.Add(id, this);
        }

        /// <summary>
        /// Removes its own entry under the old ID, before registering under the new one.
        /// </summary>
        public void SetID(string id)
        {
            if (Players.ContainsKey(ID) && Players[ID] == this)
                Players.Remove(ID);

            ID = id;
            AddToDico(ID);
        }

        public static AudioSource GetPlayer(string id)
        {
            if (!string.IsNullOrWhiteSpace(id) && Players.ContainsKey(id))
                return Players[id].Source;
            return null;
        }

        private void OnDestroy()
        {
            if (Players != null && Players.ContainsKey(ID) && Players[ID] == this)
                Players.Remove(ID);
        }
    }
}
