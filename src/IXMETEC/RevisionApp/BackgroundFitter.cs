/*
 * Resizes this RectTransform so the Image's texture covers the whole screen at its own aspect
 * ratio, cropping on one axis instead of stretching. It runs once in Start and again whenever
 * Update sees a new screen size, in the editor too because of ExecuteAlways.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.RevisionApp
{
    [ExecuteAlways]
    public class BackgroundFitter : MonoBehaviour
    {
        private Image Background;
        private RectTransform m_RectTransform;

        private float LastScreenHeight;
        private float LastScreenWidth;

        private void Awake()
        {
            Background = GetComponent<Image>();
            m_RectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            AdaptSize();
        }

        private void Update()
        {
            // The cached sizes start at 0, so the first Update after Start also recalculates.
            if(Screen.height != LastScreenHeight || Screen.width != LastScreenWidth)
            {
                LastScreenHeight = Screen.height;
                LastScreenWidth = Screen.width;
                AdaptSize();
            }
        }

        private void AdaptSize()
        {
            // Example: a 1000x500 texture gives ratio 0.5. On a 1920x1080 screen, height is 960,
            // which is below 1080, so the size becomes 2160x1080 and overflows horizontally.
            float ratio = Background.mainTexture.height / (float)Background.mainTexture.width;
            float height = Screen.width * ratio;
            float width = Screen.height / ratio;

            Vector2 newSize;
            if (height >= Screen.height)
            {
                newSize = new Vector2(Screen.width, height);
            }
            else
            {
                newSize = new Vector2(width, Screen.height);
            }

            m_RectTransform.sizeDelta = newSize;
        }
    }
}
