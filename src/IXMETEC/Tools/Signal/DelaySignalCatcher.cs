/*
 * Defers a catcher's response. When triggered, it starts a coroutine that waits a configured
 * delay, then runs the inherited actions, and then sends each non-blank name in its own list
 * through SignalManager.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace IXMETEC.Tools.Signal
{
    public class DelaySignalCatcher : SignalCatcher
    {
        [SerializeField] private float DelayTime;
        [SerializeField] private string[] SignalsToSend;

        public override void TriggerSelf(){
            // DelayTime is in milliseconds. At 0 the actions and signals run at once.
            StartCoroutine(Delay(DelayTime));
        }

        public IEnumerator Delay(float time){
            // The wait is in scaled game seconds, so a DelayTime of 1500 waits 1.5 s.
            if(time != 0)
                yield return new WaitForSeconds(time/1000);

            base.TriggerSelf();

            if(SignalsToSend != null && SignalsToSend.Length > 0)
                SendAfterSignals();
        }

        private void SendAfterSignals(){
            foreach (string action in SignalsToSend)
            {
                if(string.IsNullOrWhiteSpace(action))
                    continue;

                SignalManager.SendSignal(action);
            }
        }

    }
}
