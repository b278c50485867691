/*
 * Moves the attached Scrollbar from the mouse wheel every frame, and from ScrollUp and ScrollDown,
 * which scale by Time.deltaTime so calling them every frame gives a steady speed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DragDrop.UI {
    [RequireComponent(typeof(Scrollbar))]
    public class GUIScroller : MonoBehaviour {
        [SerializeField]
        RectTransform contentRect;

        [SerializeField]
        float scrollSpeed = 300.0f;
        [SerializeField]
        float mouseScrollMultiplier = 10.0f;
        [SerializeField]
        bool enableMouseScroll;

        Scrollbar m_scrollbar;

        // Use this for initialization
        void Start() {
            m_scrollbar = GetComponent<Scrollbar>();
        }

        void Update() {
            if(m_scrollbar.value < 1 && Input.mouseScrollDelta.y > 0)// Un commbant pour scroyller avec la souris
            {
                // The step is divided by content height so longer content moves by a smaller
                // fraction: multiplier 10, wheel delta 1 and height 1000 add 0.01.
                m_scrollbar.value += Input.mouseScrollDelta.y * (mouseScrollMultiplier / contentRect.sizeDelta.y);
            } else if(m_scrollbar.value > 0 && Input.mouseScrollDelta.y < 0) {
                m_scrollbar.value += Input.mouseScrollDelta.y * (mouseScrollMultiplier / contentRect.sizeDelta.y);
            }
        }

        public void ScrollUp() {
            if(m_scrollbar.value < 1) {
                // scrollSpeed is in content units per second: 300 over content 600 high moves the
                // bar by 0.5 per second.
                m_scrollbar.value += (scrollSpeed / contentRect.sizeDelta.y) * Time.deltaTime;
            }
        }

        public void ScrollDown() {
            if(m_scrollbar.value > 0) {
                m_scrollbar.value -= (scrollSpeed / contentRect.sizeDelta.y) * Time.deltaTime;
            }
        }
    }
}
