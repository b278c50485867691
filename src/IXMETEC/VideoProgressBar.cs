/*
 * Keeps a slider in step with video playback and seeks the video when the user clicks or drags on
 * the slider.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace IXMETEC
{
    public class VideoProgressBar : MonoBehaviour, IDragHandler, IPointerDownHandler
    {
        #region VARIABLES
        [SerializeField] private VideoPlayer player = null;
        [SerializeField] private Slider slider = null;

        private RectTransform sliderRect = null;
        private Image progress = null;
        
        private float vMin;
        private float vMax;
        private float vFull;
        private float circleFollow = 0;
        #endregion

        private void Awake()
        {
            sliderRect = slider.GetComponent<RectTransform>();
            vMin = sliderRect.rect.xMin;
            vMax = sliderRect.rect.xMax;
        }


        void Update()
        {
            // Skipped while frameCount is 0, which avoids dividing by zero; otherwise the value
            // runs from 0 to 1, e.g. frame 150 of 600 gives 0.25.
            if (player.frameCount>0)
            {
                slider.value = (float)player.frame / (float)player.frameCount;
            }
        }


        public void OnDrag(PointerEventData eventData)
        {
            TrySkip(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            TrySkip(eventData);
        }

        void TrySkip(PointerEventData eventData)
        {
            Vector2 localPoint;

            // A null camera is what Unity expects for a screen-space overlay canvas.
            if(RectTransformUtility.ScreenPointToLocalPointInRectangle(sliderRect, eventData.position,null, out localPoint))
            {
                vMin = sliderRect.rect.xMin;
                vMax = sliderRect.rect.xMax;

                // InverseLerp clamps to 0..1, so with xMin -100 and xMax 100 a local x of 50 gives
                // 0.75 and a point past either end seeks to the start or the end.
                float pct = Mathf.InverseLerp(sliderRect.rect.xMin, sliderRect.rect.xMax, localPoint.x);
                SkipToPercent(pct);
            }
        }

        /// <summary>
        /// The cast truncates, so 0.75 of 401 frames gives 300.75 and seeks to frame 300.
        /// </summary>
        void SkipToPercent(float pct)
        {
            var frame = player.frameCount * pct;
            player.frame = (long)frame;
        }

    }
}
