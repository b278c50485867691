/*
 * Switches a filter button between two color sets, applied to its border, background and icon
 * images. It also lets callers add, remove or clear the button's click listeners.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Veldador
{
    public class LibraryFilterButton : MonoBehaviour
    {
        [SerializeField] private Button Button;
        [SerializeField] private Image Border;
        [SerializeField] private Image Background;
        [SerializeField] private Image Icon;
        [SerializeField] private StateColors ActiveColors;
        [SerializeField] private StateColors InactiveColors;
        
        /// <summary>
        /// Holds one color per tinted image; ActiveColors and InactiveColors are each filled in
        /// through this serializable struct.
        /// </summary>
        [System.Serializable]
        public struct StateColors 
        {
            public Color Border;
            public Color Background;
            public Color Icon;
        }
        
        public void Activate(bool isActive)
        {
            var colors = isActive ? ActiveColors : InactiveColors;
            Border.color = colors.Border;
            Background.color = colors.Background;
            Icon.color = colors.Icon;                
        }

        /// <summary>
        /// AddListener does not check for an existing copy, so adding the same action twice makes
        /// it run twice per click.
        /// </summary>
        public void AddListener(UnityAction listener) { Button.onClick.AddListener(listener); }
        public void RemoveListener(UnityAction listener) { Button.onClick.RemoveListener(listener); }
        public void RemoveAllListeners() { Button.onClick.RemoveAllListeners(); }
    }
}
