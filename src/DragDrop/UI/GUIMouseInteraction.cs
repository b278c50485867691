/*
 * Turns EventSystem pointer enter and exit on this object into three UnityEvents, with onMouseOver
 * fired every frame in between from Update.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace DragDrop.UI {
    public class GUIMouseInteraction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        public UnityEvent onMouseEnter;
        public UnityEvent onMouseOver;
        public UnityEvent onMouseExit;
        bool callMouseOver;

        #region Start & Update
        void Start() {
            callMouseOver = false;
        }

        // OnMouseEnter event handler, used internally
        void OnMouseEnter() {
            if(onMouseEnter != null)
                onMouseEnter.Invoke();
        }

        // OnMouseOver event handler, used internally
        void OnMouseOver() {
            if(onMouseOver != null)
                onMouseOver.Invoke();
        }

        // OnMouseExit event handler, used internally
        void OnMouseExit() {
            if(onMouseExit != null)
                onMouseExit.Invoke();
        }

        public void OnPointerEnter( PointerEventData eventData ) {
            OnMouseEnter();
            // Set after the enter event so Update repeats onMouseOver each frame until pointer
            // exit clears it.
            callMouseOver = true;
        }

        void Update() {
            if(callMouseOver) {
                OnMouseOver();
            }
        }

        public void OnPointerExit( PointerEventData eventData ) {
            callMouseOver = false;
            OnMouseExit();
        }
        #endregion
    }
}
