/*
 * Keeps a chosen GameObject hidden, shows it while the pointer is over this UI element, and hides
 * it again when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Veldador.UI
{
    public class ShowOnMouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] public GameObject ObjectOnOver;

        private void Awake()
        {
            ObjectOnOver.SetActive(false);
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            ObjectOnOver.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ObjectOnOver.SetActive(false);
        }
    }
}
