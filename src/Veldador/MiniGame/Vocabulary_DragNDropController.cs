/*
 * Holds the shared drag state for the vocabulary game in static fields. OnDrag records the dragged
 * word and its name, and DropZoneEnter and DropZoneExit set and clear the zone under the pointer.
 * EndDrag then places the word in that zone and marks the zone as wrong or as filled correctly.
 */
using IXMETEC.Services;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.MiniGame
{
    public class Vocabulary_DragNDropController : MonoBehaviour
    {
        // Static variables
        private static Transform Dragging;
        private static string DraggingName;
        private static Transform Droping;

        private static RectTransform m_Layout;

        public static void SetLayout(RectTransform layout) { m_Layout = layout; }
        public static void OnDrag(Transform tr, string name)
        {
            Dragging = tr;
            DraggingName = name;
        }

        public static void DropZoneEnter(Transform tr) { Droping = tr; }
        public static void DropZoneExit() { Droping = null; }
        public static void EndDrag()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
            if (Dragging != null && Droping != null)
            {
                UIDropZone DropZone = Droping.GetComponent<UIDropZone>();
                // A zone that is already filled rejects the drop, and nothing is moved.
                if (DropZone.isFilled) { return; }

                // A wrong word is still placed in the zone; only a matching name sets IsCorrect.
                if (!DropZone.CheckItem(DraggingName))
                {
                    DropZone.Wrong();
                }
                else
                {
                    DropZone.Filled();
                    DropZone.IsCorrect = true;
                }
                SetPosition(DropZone);
                Dragging.GetComponent<UIWord>().SetInDropZone();
            }
            Dragging = null;
        }
        private static void SetPosition(UIDropZone dropzone)
        {
            // The word becomes a child of the zone, stretched over it with no size offset and
            // centred at its origin.
            Dragging.SetParent(Droping, false);
            (Dragging as RectTransform).anchorMin = Vector2.zero;
            (Dragging as RectTransform).anchorMax = Vector2.one;
            (Dragging as RectTransform).sizeDelta = Vector2.zero;
            Dragging.localScale = Droping.localScale;
            Dragging.localPosition = Vector3.zero;
        }
    }

}
