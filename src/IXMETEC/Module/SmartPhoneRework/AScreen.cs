/*
 * Base for phone screens. Show switches the phone to the configured orientation, sets whether
 * clicks are kept to the phone, then calls the OnShow hook with the given data; Hide is left to
 * each screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UEvent = UnityEngine.Events;

namespace IXMETEC.Module.SmartPhoneRework
{
    public abstract class AScreen : MonoBehaviour
    {
        [SerializeField]
        private bool Horizontal = false;
        [SerializeField]
        private bool MouseOnlyForPhone = true;
        [SerializeField]
        private bool QuitOnClick = true;

        public void Show(params string[] data)
        {
            if (Horizontal)
            {
                PhoneRework.SetState(PhoneRework.State.HorizontallyShown);
            }
            else
            {
                PhoneRework.SetState(PhoneRework.State.VerticallyShown);
            }
            PhoneRework.MouseOnlyForPhone(MouseOnlyForPhone);
            // Runs after the phone state is set, so an override sees the phone already in its
            // orientation.
            OnShow(data);
        }

        protected virtual void OnShow(params string[] data) { }
        abstract public void Hide();
    }
}
