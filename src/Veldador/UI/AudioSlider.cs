/*
 * Wraps a slider so that a callback fires only for changes the user makes by pressing the mouse
 * over it, while SetTime can move it from code without triggering that callback. Update tracks
 * Clic, set by a press over the slider and cleared once the button is fully released. Value
 * changes are checked one frame later against Clic.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Veldador.UI
{
    public class AudioSlider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Slider Slider;
        /// <summary>
        /// Entered tracks whether the pointer is over the slider; Clic stays true from a press made
        /// over it until the button is released.
        /// </summary>
        private bool Entered, Clic;

        public void RemoveAllListeners()
        {
            Slider.onValueChanged.RemoveAllListeners();
        }

        public void OnValueChangedByMouse(Action<float> action)
        {
            Slider.onValueChanged.RemoveAllListeners();
            Slider.onValueChanged.AddListener((time) =>
            {
                // Every value change, from code or user, goes through this coroutine; only Clic
                // decides whether the action runs.
                StartCoroutine(UpdateTime(time, action));
            });

        }

        IEnumerator UpdateTime(float time, Action<float> action)
        {
            // Waits one frame so that Update has recorded this frame's press before Clic is
            // checked.
            yield return 0;

            if (Clic)
            {
                action(time);
            }
        }

        public void SetTime(float time)
        {
            // Ignored while the user is dragging, so code updates do not fight the drag.
            if (Clic) return;

            bool entered = Entered;

            Entered = false;
            Slider.value = time;
            Entered = entered;
        }

        private void Update()
        {
            if (Entered && Input.GetMouseButtonDown(0))
            {
                Clic = true;
            }
            else if (Clic)
            {
                // Cleared only on a frame where the button is neither pressed, held nor released.
                if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButton(0) && !Input.GetMouseButtonUp(0))
                {
                    Clic = false;
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            Entered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Entered = false;
        }
    }
};
