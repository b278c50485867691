/*
 * Attached to an animator state, it sends one signal through SignalManager when the state is
 * entered or when it is exited, depending on the When setting. The other callback does nothing.
 */
using UnityEngine;

namespace IXMETEC.Tools.Signal
{
    public class SignalSenderAnimator : StateMachineBehaviour
    {
        [SerializeField] string SignalID;
        enum _When
        {
            OnEnter,
            OnExit
        }
        [SerializeField] _When When;

        override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            if (When == _When.OnEnter)
                SignalManager.SendSignal(SignalID);
        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
        {
            if (When == _When.OnExit)
                SignalManager.SendSignal(SignalID);
        }
    }
}
