/*
 * A phone screen that shows and hides only by setting the "Shown" bool on its own Animator,
 * ignoring any data passed to Show.
 */
using UnityEngine;

namespace IXMETEC.Module.SmartPhoneRework
{
    public class DefaultScreen : AScreen
    {
        private Animator Animator;
        private void Awake()
        {
            Animator = GetComponent<Animator>();
        }
        protected override void OnShow(params string[] data)
        {
            Animator.SetBool("Shown", true);
        }
        public override void Hide()
        {
            Animator.SetBool("Shown", false);
        }
    }
}
