/*
 * In Close mode, a signal hides the proposal currently displayed, if any, and then runs the
 * inherited actions. Start keeps the base trigger-on-start behaviour in both modes.
 */
using System.Collections;
using System.Collections.Generic;
using IXMETEC.UI.Toaster;
using UnityEngine;

namespace IXMETEC.Tools.Signal
{
    public class UIProposalSignalCatcher : SignalCatcher
    {
        [SerializeField] private bool Close;

        [SerializeField] private string ProposalFileName;

        public override void Start()
        {
            if (Close)
            {
                base.Start();
                return;
            }
            StartCoroutine(PreLoading());
            base.Start();
        }

        IEnumerator PreLoading()
        {
            yield break;
        }


        public override void TriggerSelf()
        {
            if (Close)
            {
                // The null-conditional call tolerates no proposal being on screen.
                Proposal.GetCurrentlyDisplayed()?.Hide();
                base.TriggerSelf();
                return;
            }
        }

    }
}
