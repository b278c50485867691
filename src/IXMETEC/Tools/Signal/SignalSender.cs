/*
 * Sends one list of signals when the player enters its trigger collider and another list when the
 * player leaves. With the one-time flag set, the whole GameObject is destroyed after the first
 * send. An AudioSource on the same object, if present, plays its clip on entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IXMETEC.Tools.Signal
{
    public class SignalSender : MonoBehaviour
    {
        [SerializeField] private List<string> TriggerTargetIds;

        [SerializeField] private List<string> ActionOnExit;

        [SerializeField] private bool OneTimeTrigger = true;

        AudioSource audioSource;

        void Awake()
        {
            audioSource = GetComponent<AudioSource>();
        }

        public void TriggerSelf()
        {
            foreach (var triggerId in TriggerTargetIds)
            {
                SignalManager.SendSignal(triggerId);
            }
            if (OneTimeTrigger)
            {
                Destroy(gameObject);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only colliders tagged Player count; other bodies entering or leaving are ignored.
            if (other.tag != "Player")
                return;

            PlaySound();
            TriggerSelf();
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.tag != "Player")
                return;

            foreach (var action in ActionOnExit)
            {
                SignalManager.SendSignal(action);
            }
        }

        void PlaySound()
        {
            if (audioSource != null)
            {
                audioSource.PlayOneShot(audioSource.clip);
            }
        }

    }
}
