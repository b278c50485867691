/*
 * Resizes a scroll view every frame, in edit mode too, so it hugs its content up to a maximum on
 * each enabled axis. When an axis is fitted and the view stretches across its parent, its anchors
 * are collapsed to the middle so sizeDelta becomes an absolute size. The target is the content
 * size plus the opposite scrollbar's thickness when that scrollbar is active. It is capped by
 * MaxSize, or by the screen size minus MaxSize when FromWindowBorder is set. A LayoutElement, if
 * present, receives the same size as its preferred size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    [ExecuteAlways]
    public class FitterScrollView: MonoBehaviour
    {
        public bool HorizontalFitter;
        public bool VerticalFitter;
        public Vector2 MaxSize = Vector2.zero;
        public bool FromWindowBorder;
        private Vector2 _MaxSize
        {
            get
            {
                // Example: with FromWindowBorder on a 1280 by 720 screen and MaxSize 100 by 50,
                // the cap is 1180 by 670.
                if (FromWindowBorder) return new Vector2(Screen.width, Screen.height) - MaxSize;
                return MaxSize;
            }
        }

        private ScrollRect m_ScrollRect;
        private RectTransform ScrollViewRectTransform;
        private float VerticalScrollbarSize;
        private float HorizontalScrollbarSize;
        private LayoutElement m_LayoutElement;

        // Use this for initialization
        void Start()
        {
            // Scrollbar thicknesses are read once here, so later changes to their size are not
            // picked up by Update.
            m_ScrollRect = GetComponent<ScrollRect>();
            ScrollViewRectTransform = m_ScrollRect.GetComponent<RectTransform>();
            if (m_ScrollRect.verticalScrollbar != null)
                VerticalScrollbarSize = m_ScrollRect.verticalScrollbar.GetComponent<RectTransform>().rect.width;
            if (m_ScrollRect.horizontalScrollbar != null)
                HorizontalScrollbarSize = m_ScrollRect.horizontalScrollbar.GetComponent<RectTransform>().rect.height;
            m_LayoutElement = GetComponent<LayoutElement>();
        }

        // Update is called once per frame
        void Update()
        {
            Vector2 newSize = ScrollViewRectTransform.sizeDelta;
            if (HorizontalFitter)
            {
                // Anchors at 0 and 1 make the width stretch with the parent; moving both to 0.5
                // turns sizeDelta.x into the actual width.
                if (ScrollViewRectTransform.anchorMin.x == 0 && ScrollViewRectTransform.anchorMax.x == 1)
                {
                    ScrollViewRectTransform.anchorMin = new Vector2(0.5f, ScrollViewRectTransform.anchorMin.y);
                    ScrollViewRectTransform.anchorMax = new Vector2(0.5f, ScrollViewRectTransform.anchorMax.y);
                }
                float toFitMore = m_ScrollRect.verticalScrollbar != null && m_ScrollRect.verticalScrollbar.gameObject.activeSelf ? VerticalScrollbarSize : 0;
                // Example: content 400 wide with a 20-wide active vertical scrollbar and a cap of
                // 600 gives 420, while content 700 wide gives 600.
                if (m_ScrollRect.content.rect.width + toFitMore < _MaxSize.x)
                {
                    newSize.x = (m_ScrollRect.content.rect.width + toFitMore);
                }
                else
                {
                    newSize.x = _MaxSize.x;
                }

                if (m_LayoutElement != null)
                {
                    m_LayoutElement.preferredWidth = newSize.x;
                    // A flexible width of -1 switches flexible sizing off, so layout groups use
                    // the preferred width set above.
                    m_LayoutElement.flexibleWidth = -1;
                }
            }

            if (VerticalFitter)
            {
                if (ScrollViewRectTransform.anchorMin.y == 0 && ScrollViewRectTransform.anchorMax.y == 1)
                {
                    ScrollViewRectTransform.anchorMin = new Vector2(ScrollViewRectTransform.anchorMin.x,0.5f);
                    ScrollViewRectTransform.anchorMax = new Vector2(ScrollViewRectTransform.anchorMax.x,0.5f);
                }
                // The horizontal scrollbar's thickness is added only while its object is active.
                float toFitMore = m_ScrollRect.horizontalScrollbar != null && m_ScrollRect.horizontalScrollbar.gameObject.activeSelf ? HorizontalScrollbarSize : 0;
                if (m_ScrollRect.content.rect.height + toFitMore < _MaxSize.y)
                {
                    newSize.y = (m_ScrollRect.content.rect.height + toFitMore);
                }
                else
                {
                    newSize.y = _MaxSize.y;
                }

                if (m_LayoutElement != null)
                {
                    m_LayoutElement.preferredHeight = newSize.y;
                    m_LayoutElement.flexibleHeight = -1;
                }
            }
            // An axis that is not fitted keeps its current sizeDelta.
            ScrollViewRectTransform.sizeDelta = newSize;
        }
    }
}
