/*
 * Copies a reference RectTransform's width, height or both, plus DeltaSize, onto this element
 * every frame, including in edit mode. The size goes to a LayoutElement's preferred size when one
 * is present, otherwise straight into sizeDelta. SetUp lets code choose the reference, the axes
 * and the delta at runtime.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    /// <summary>
    /// This component resize element based on reference
    /// <para>
    /// Exemple :
    /// Vertical and Horizontal
    /// This element will resize along the reference rect transform
    /// </para>
    /// </summary>
    [ExecuteInEditMode]
    public class SizeFitter : MonoBehaviour
    {
        [SerializeField] private RectTransform Reference;
        [SerializeField] private bool Vertical;
        [SerializeField] private bool Horizontal;

        [SerializeField]
        private Vector2 DeltaSize = Vector2.zero;

        private RectTransform RectTransform;
        private Vector2 LastSize = Vector2.zero;
        private LayoutElement Layout;

        private void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            Layout = GetComponent<LayoutElement>();
        }

        public void SetUp(RectTransform reference, bool vertical, bool horizontal) => SetUp(reference, vertical, horizontal, Vector2.zero);
        public void SetUp(RectTransform reference, bool vertical, bool horizontal, Vector2 delta)
        {
            this.Reference = reference;
            this.Vertical = vertical;
            this.Horizontal = horizontal;
            this.DeltaSize = delta;
        }

        private void Update()
        {
            if(!Vertical && !Horizontal) return;
            // When the cached transform is missing, Awake is rerun and sizing waits until the next
            // frame.
            if(RectTransform == null)
            {
                Awake();
                return;
            }

            // Reference must be assigned whenever either axis is on.
            LastSize = new Vector2(Reference.rect.width, Reference.rect.height);
            // A LayoutElement takes priority, so sizeDelta is left alone when one is present.
            if(Layout != null) UpdateLayout();
            else UpdateRect();
        }

        private void UpdateLayout()
        {
            if (Horizontal) Layout.preferredWidth  = LastSize.x + DeltaSize.x;
            if (Vertical)   Layout.preferredHeight = LastSize.y + DeltaSize.y;
        }

        private void UpdateRect()
        {
            var size = RectTransform.sizeDelta;
            // Example: a reference of 300 by 100 with DeltaSize (-20, 10) gives 280 by 110; an
            // axis that is off keeps its current value.
            if (Horizontal) size.x = LastSize.x + DeltaSize.x;
            if (Vertical)   size.y = LastSize.y + DeltaSize.y;
            RectTransform.sizeDelta = size;
        }
    }
}
