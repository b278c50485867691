/*
 * Plays a voice message on the phone. Play fills in the name and job, downloads the audio clip and
 * the avatar, and starts playback when the clip arrives. It also registers a condition with Phone
 * that holds the phone on this screen until the clip has been heard to its end or the screen goes
 * away. Update tracks the furthest point reached in lastTimeListened, moves the slider, and stamps
 * the static LastAudioTime while audio plays; authentication also resets that timestamp.
 */
using System;
using Veldador;
using Veldador.Tools;
using Veldador.UI;
using TMPro;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class PhoneMessage : MonoBehaviour {
        #region SerializeField
        [SerializeField] Image Avatar = null;
        [SerializeField] AudioSlider Slider = null;
        [SerializeField] TextMeshProUGUI Name = null;
        [SerializeField] TextMeshProUGUI Job = null;
        [SerializeField] Button PausePlayButton = null;
        [SerializeField] Sprite playImage = null;
        [SerializeField] Sprite pauseImage = null;
        [SerializeField] AudioSource AudioSource = null;
        #endregion

        //Contient le dernier point utilisateur dans le temps sur n'importe quelle audio de message
        float lastTimeListened ;

        // Date du dernier son écouté
        public static DateTime LastAudioTime ;
 
        #region Unity Events
        void Awake()
        {
            // Starts inactive; Phone.showScreen activates it for VOICEMESSAGE.
            gameObject.SetActive(false);
            LastAudioTime = DateTime.Now ;
        }

        void Start()
        {
            PausePlayButton.onClick.AddListener(TogglePause);
            Slider.OnValueChangedByMouse(SkipTo);
            // Shows the play sprite, which TogglePause and Update read as the paused state.
            Pause();
        }

        void OnEnable()
        {
            // Subscribed only while active, so authentication resets LastAudioTime only while this
            // screen is open.
            AuthManager.AuthenticatedEvent += InitActivityTracking;
        }

        void OnDisable()
        {
            AuthManager.AuthenticatedEvent -= InitActivityTracking;
        }

        private void InitActivityTracking()
        {
            LastAudioTime = DateTime.Now;
        }
        #endregion

        #region Public Methods
        public void Play(string name, string job, string avatarUrl, string audioUrl)
        {
            Name.text = name;
            Job.text = job;

            // Playback starts whenever the download resolves. A failed download is logged and
            // leaves the previous clip on the AudioSource.
            Utilities.HTTPGetAudioClip(audioUrl)
                .Then(audioClip =>
                {
                    AudioSource.clip = audioClip;
                    AudioSource.time = 0f;
                    Play();
                })
                .Catch(error =>
                {
                    TaggedLog.LogError(TaggedLog.LogTag.WebRequestError, "Phone Message audio failed to download : " + error.Message);
                });

            Services.WebDownloading.Sprite(avatarUrl, sprite => Avatar.sprite = sprite) ;

            // Reset before the condition is registered, so each new message has to be heard again
            // from 0.
            lastTimeListened = 0 ;

            // The condition becomes true once the screen is inactive, there is no clip, or
            // lastTimeListened reaches the clip length. For example, with a 30 s clip,
            // ReturnToHome is refused until 30 s is reached.
            Phone.StayOnCurrentScreenUntil( () => 
                  !gameObject.activeSelf
              || AudioSource == null
              || AudioSource.clip == null 
              || lastTimeListened >= AudioSource.clip.length
            );
        }

        /// <summary>
        /// lastTimeListened only ever moves forward: seeking back with the slider does not lower
        /// it, while seeking forward with SkipTo counts as listened.
        /// </summary>
        void Update()
        {
            // Evolution du temps d'écoute du dernier audio en cours d'écoute
            if( lastTimeListened < AudioSource.time )
                lastTimeListened = AudioSource.time ;
            // At its end the clip stops and its time goes back to 0, while the button still shows
            // pause: it was heard to the end.
            else if( lastTimeListened > 0 && !AudioSource.isPlaying && PausePlayButton.image.sprite == pauseImage )
                lastTimeListened = AudioSource.clip.length ;

            if (AudioSource.isPlaying)
            {
                // The slider takes a fraction from 0 to 1; e.g. 15 s into a 60 s clip gives 0.25.
                Slider.SetTime(AudioSource.time / AudioSource.clip.length);
                LastAudioTime = DateTime.Now;
            }
          
        }

        public void SkipTo(float value)
        {
            // value is the slider's fraction from 0 to 1; 0.5 on a 40 s clip seeks to 20 s.
            AudioSource.time = AudioSource.clip.length * value;
        }

        public void TogglePause()
        {
            // The button sprite is the only play/pause state, and the play sprite means paused.
            if (PausePlayButton.image.sprite == playImage)
            {
                Play();
            }
            else
            {
                Pause();
            }
        }
        #endregion

        #region Private Methods

        private void Play()
        {
            AudioSource.Play();
            PausePlayButton.image.sprite = pauseImage;
        }

        private void Pause()
        {
            AudioSource.Pause();
            PausePlayButton.image.sprite = playImage;
        }

        private void SkipToPercent(float pct)
        {
            if (AudioSource.time == 0)
                AudioSource.Play();
            AudioSource.time = AudioSource.clip.length * pct;
        }
        #endregion
    }
}
