/*
 * Places a map marker by anchor coordinates and reports that coordinate to a callback when
 * clicked. A static reference keeps at most one marker highlighted at a time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.Map
{
    public class MapSelectorPoint : MonoBehaviour
    {
        [SerializeField] private Button Button = null;
        [Header("Map Point Sprites")]
        [SerializeField] private Sprite InactiveSprite = null;
        [SerializeField] private Sprite ActiveSprite = null;

        Action<Vector2> OnSelect;
        Vector2 Position;

        private static MapSelectorPoint CurrentlySelected;

        private void Awake()
        {
            Button.onClick.AddListener(SelectPoint);
        }

        public void SetPoint(Vector2 position, Action<Vector2> onSelect)
        {
            OnSelect = onSelect;
            Position = position;
            gameObject.SetActive(true);
            // SetPosition
            RectTransform rect = transform as RectTransform;
            // Setting both anchors to the same value pins the marker at that fraction of its
            // parent, so (0.5, 0.5) is the centre. The sprite is reset to inactive in case the
            // marker was highlighted before.
            rect.anchorMin = rect.anchorMax = position;
            (Button.targetGraphic as Image).sprite = InactiveSprite;
        }

        private void SelectPoint()
        {
            // The callback runs before the highlight moves. CurrentlySelected is shared by every
            // marker, course and debug alike.
            OnSelect(Position);
            if (CurrentlySelected != null)
                CurrentlySelected.Activate(false);
            CurrentlySelected = this;
            Activate(true);
        }

        private void Activate(bool active)
        {
            (Button.targetGraphic as Image).sprite = active ? ActiveSprite : InactiveSprite;
        }
    }
}
