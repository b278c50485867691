/*
 * Lets a UI element be grabbed with the pointer, follow the mouse while held, and otherwise sit on
 * or glide to a home transform. Pointer down records the grab offset, raises the element above its
 * siblings, shows the optional Shadow and swaps the cursor. Update then moves the element with the
 * mouse and reports each frame through onDragged until pointer up raises onDropped. While not
 * held, Update pins it to homeTransform whenever snapped is true, and SwitchHomeTransform clears
 * snapped while a coroutine eases it to the new target.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace DragDrop.UI {
    public class GUIMouseDragDrop : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
        /// <summary>
        /// False only while MoveCoroutine is easing toward a new home, so Update does not pin the
        /// element and fight the coroutine over its position.
        /// </summary>
        bool snapped;
        bool clicked;

        public Texture2D cursorTexture;
        private Vector2 offset = new Vector2();

        private Shadow shadow;

        // The transform that this gui thing is movig towards
        public Transform homeTransform;
        public bool disableInteraction;

        public Action<GUIMouseDragDrop> onPickedUp;
        public Action<GUIMouseDragDrop> onDragged;
        public Action<GUIMouseDragDrop> onDropped;

        private Coroutine coroutine;

        #region Start & Update
        void Start() {
            disableInteraction = false;
            clicked = false;
            snapped = true;
            shadow = GetComponent<Shadow>();

            if(shadow) {
                shadow.enabled = false;
            }
        }

        void Update() {
            if(clicked) {
                transform.position = Input.mousePosition + new Vector3(offset.x, offset.y);
                if(onDragged != null)
                    onDragged(this);
            } else {
                if(homeTransform != null && snapped) {
                    this.transform.position = homeTransform.position;
                }
            }
        }
        #endregion

        public void SwitchHomeTransform(Transform newTransform, float moveTime, Func<float, float> movementMap) {
            homeTransform = newTransform;


            snapped = false;

            // Stopping the previous move keeps a single coroutine writing the position when the
            // home changes again mid-flight.
            if(coroutine != null)
                StopCoroutine(coroutine);
            coroutine = StartCoroutine(MoveCoroutine(moveTime, movementMap));
        }

        IEnumerator MoveCoroutine(float moveTime, Func<float, float> movementMap) {
            float timer = 0;
            Vector3 startPos = transform.position;

            while(timer <= moveTime) {
                // movementMap turns the elapsed fraction into a blend weight; with moveTime 0.5
                // and timer 0.25 it receives 0.5, so an identity map puts the element halfway.
                transform.position = Vector3.Lerp(startPos, homeTransform.position, movementMap(timer / moveTime));

                timer += Time.deltaTime;
                yield return null;
            }

            // The last loop frame can stop short of weight 1; once snapped is set, Update places
            // the element exactly on homeTransform.
            snapped = true;

            yield return null;
        }


        public void OnPointerDown( PointerEventData eventData ) {
            if(disableInteraction)
                return;

            if(shadow != null)
                shadow.enabled = true;

            if(onPickedUp != null)
                onPickedUp(this);
            clicked = true;
            // Keeping the gap between element and pointer lets Update move it without jumping its
            // grab point onto the cursor.
            offset = transform.position - Input.mousePosition;
            // put game object on top of others
            transform.SetAsLastSibling();

            // Mouse Cursor Change to Fist state!
            Cursor.SetCursor(cursorTexture, new Vector2(30, 20), CursorMode.ForceSoftware);
        }

        public void OnPointerUp( PointerEventData eventData ) {
            // Not gated by disableInteraction, so a release always ends the drag and restores the
            // default cursor.
            clicked = false;

            if(shadow != null)
                shadow.enabled = false;

            if(onDropped != null)
                onDropped(this);

            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
