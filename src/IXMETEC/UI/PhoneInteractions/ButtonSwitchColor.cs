/*
 * Swaps a button's background and icon colors while the pointer is over it, using a highlight
 * color chosen once in Start.
 */
namespace IXMETEC.UI.PhoneInteractions
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;

    public class ButtonSwitchColor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Color color;
        private Image image, icon;
        private void Start()
        {
            image = base.GetComponent<Image>();
            icon = base.transform.GetChild(1).GetComponent<Image>();
            if (!icon)
            {
                Debug.LogWarning("The second child of the button (index 1) must have an Image Component");
                color = Color.magenta;
                return;
            }
            // The icon's color is used if it is not white, then the background's; if both are
            // white, the color stays default(Color), transparent black. Example: a red icon on a
            // white background gives red, so hovering shows a white icon on red, and leaving
            // restores both.
            if (icon.color != Color.white)
            {
                color = icon.color;
                return;
            }
            if (image.color != Color.white)
            {
                color = image.color;
                return;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            icon.color = Color.white;
            image.color = color;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            icon.color = color;
            image.color = Color.white;
        }
    }
}
