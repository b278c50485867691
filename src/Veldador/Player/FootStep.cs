/*
 * Loops a footstep sound on one AudioSource while the player walks. The indoor or outdoor clip is
 * picked from PlaceManager.IsOutside each time playback starts. Play(bool) turns a movement flag
 * into Play or Stop, and the start of a loading screen also calls Stop.
 */
using IXMETEC.Module;
using UnityEngine;

namespace Veldador.Player
{
    public class FootStep : MonoBehaviour
    {
        [SerializeField]
        public AudioClip FootStepInside;
        [SerializeField]
        public AudioClip FootStepOutside;

        private AudioClip CurrentClip => Veldador.PlaceManager.IsOutside ? FootStepOutside : FootStepInside;

        [SerializeField]
        private AudioSource Source;

        private bool IsPlaying;

        void Awake()
        {
            Source.loop = false;
            Source.volume = 0.2f;

            LoadingScreen.OnLoadingBegin += Stop;
        }

        public void Play(bool play)
        {
            if (play)
            {
                Play();
            }
            else
            {
                Stop();
            }
        }

        public void Play()
        {
            if (!IsPlaying)
            {
                // IsPlaying keeps a call made every frame from restarting the clip. The clip is
                // chosen only here, so crossing between inside and outside mid-walk keeps the old
                // sound until Stop and then Play.
                Source.loop = IsPlaying = true;

                Source.clip = CurrentClip;

                Source.Play();
            }
        }

        public void Stop()
        {
            // Only looping is switched off, so the step in progress finishes instead of being cut.
            // Resetting IsPlaying lets the next Play start again.
            Source.loop = IsPlaying = false;
        }
    }
}
