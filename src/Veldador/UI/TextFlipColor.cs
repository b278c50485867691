/*
 * Sets a TextMeshPro text to the hover colour while the pointer is over this UI element, and back
 * to the normal colour when it leaves.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Veldador.UI
{
    public class TextFlipColor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI Text;
        [SerializeField] private Color Normal;
        [SerializeField] private Color Hover;

        public void OnPointerEnter(PointerEventData eventData)
        {
            Text.color = Hover;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Text.color = Normal;
        }

    }
}
