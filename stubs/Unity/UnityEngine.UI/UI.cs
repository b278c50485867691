// Stand-in for Unity UI (UnityEngine.UI) and the canvas types of UnityEngine: graphics, texts,
// selectables (Button, Toggle, Slider, Scrollbar, InputField, Dropdown), ScrollRect, layout
// components (horizontal, vertical and grid groups place their children each frame; the other
// layout components hold their settings), Canvas and CanvasGroup.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { WorldSpace = 2 }
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
        public bool overrideSorting;
        public float planeDistance = 100;
        public string sortingLayerName = "Default";
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }

    public sealed class CanvasRenderer : Component
    {
        float alpha = 1;
        public void SetAlpha(float a) => alpha = a;
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera and the canvas plane are ignored here: the screen point only goes through the
        /// rect's inverse transform and the call always returns true, unlike Unity, which projects
        /// through the camera and returns false when the point misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Texture mainTexture => null;
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Tiled = 2, Filled = 3 }
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        [SerializeField] float m_FillAmount = 1;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool preserveAspect { get; set; }
        public override Texture mainTexture => m_Sprite?.texture;
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
        /// <summary>As in Unity, the white texture when no texture is set.</summary>
        public override Texture mainTexture => m_Texture != null ? m_Texture : Texture2D.whiteTexture;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    /// <summary>
    /// Shadow draws nothing and RectMask2D clips nothing here, unlike Unity.
    /// </summary>
    public class Shadow : MonoBehaviour { }
    public class RectMask2D : UIBehaviour { }
    public class GraphicRaycaster : BaseRaycaster { }

    /// <summary>
    /// The scaler only holds its settings here; the canvas is never scaled toward
    /// referenceResolution, unlike Unity.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize = 1 }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float scaleFactor = 1;
    }

    // ---- selectables ----

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        protected bool hasSelection;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        /// <summary>
        /// The target graphic is found and kept but never changed here, unlike Unity, which shows
        /// normal, highlighted, pressed and disabled states on it through the selectable's
        /// transition.
        /// </summary>
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); }

        /// <summary>Interactable, and no parent CanvasGroup (up to one that ignores its parents) forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnPointerDown(PointerEventData eventData) { if (IsInteractable()) Select(); }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition { None = 0, Fade = 1 }
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn = true;
        [SerializeField] ToggleGroup m_Group;
        public ToggleTransition toggleTransition = ToggleTransition.Fade;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set { m_Group?.UnregisterToggle(this); m_Group = value; if (value != null && isActiveAndEnabled) value.RegisterToggle(this); }
        }
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled && m_IsOn && !m_Group.AnyTogglesOn(this) && !m_Group.allowSwitchOff && !value) return;
            m_IsOn = value;
            if (m_Group != null && value && isActiveAndEnabled) m_Group.NotifyToggleOn(this, notify);
            // The check graphic jumps straight to alpha 1 or 0 here, ignoring toggleTransition,
            // unlike Unity, which fades it when the transition is Fade.
            if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1 : 0);
            if (notify) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable() { base.OnEnable(); m_Group?.RegisterToggle(this); }
        protected override void OnDisable() { m_Group?.UnregisterToggle(this); base.OnDisable(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && IsInteractable()) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
        public void RegisterToggle(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        public void UnregisterToggle(Toggle t) => toggles.Remove(t);
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in toggles.ToArray())
                if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
        }
        internal bool AnyTogglesOn(Toggle except) => toggles.Any(t => t != except && t.isOn);
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1, m_Value;
        public Direction direction;
        public SliderEvent onValueChanged = new SliderEvent();
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
        public virtual float value { get => m_Value; set => Set(value, true); }
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }
        /// <summary>
        /// Dragging does not move the slider here, unlike Unity, which sets value from the
        /// pointer's place along the slider.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
    }

    public class Scrollbar : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }
        [SerializeField] float m_Value, m_Size = 0.2f;
        public Direction direction;
        public ScrollEvent onValueChanged = new ScrollEvent();
        public float value { get => m_Value; set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); } }
        public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
        /// <summary>
        /// Dragging the handle does not move the scrollbar here, unlike Unity.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData) { }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        public enum MovementType { Elastic = 1, Clamped = 2 }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] Vector2 m_NormalizedPosition = new Vector2(0, 1);
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f, decelerationRate = 0.135f, scrollSensitivity = 1;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public Vector2 velocity { get; set; }
        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            // Only the stored value changes here; content is never moved and the scrollbars are
            // not updated, unlike Unity, where normalizedPosition moves the content within the
            // viewport.
            set { if (m_NormalizedPosition == value) return; m_NormalizedPosition = value; onValueChanged.Invoke(value); }
        }
        public float verticalNormalizedPosition { get => m_NormalizedPosition.y; set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        public void StopMovement() => velocity = Vector2.zero;
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }
        /// <summary>
        /// Drags, inertia and elasticity have no effect here, unlike Unity.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }

    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard = 0, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [SerializeField] protected string m_Text = "";
        public Text textComponent;
        public Graphic placeholder;
        public ContentType contentType;
        public int characterLimit;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public EndEditEvent onEndEdit = new EndEditEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public int caretPosition { get; set; }
        public string text { get => m_Text; set => SetText(value, true); }
        void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = contentType == ContentType.Password ? new string('*', value.Length) : value;
            caretPosition = value.Length;
            if (notify) onValueChanged.Invoke(value);
        }
        public void DeactivateInputField() { if (hasSelection) onEndEdit.Invoke(m_Text); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnSubmit(BaseEventData eventData) { onSubmit.Invoke(m_Text); }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public RectTransform template;
        public Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
        public int value { get => m_Value; set => Set(value, true); }
        void Set(int v, bool notify)
        {
            v = Mathf.Clamp(v, 0, Math.Max(0, m_Options.Count - 1));
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(v);
        }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }
        /// <summary>
        /// Clicking does not open the option list here, unlike Unity, which builds the list from
        /// template.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }

    // ---- layout: settings only ----

    public interface ILayoutElement { }
    public interface ILayoutController { }

    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        public bool ignoreLayout;
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
        public int layoutPriority = 1;
    }

    /// <summary>
    /// Each frame, after LateUpdate (where Unity rebuilds the canvases' layout), horizontal, vertical
    /// and grid groups place their active children that do not ignore layout, from the group's
    /// rectangle, padding, spacing and childAlignment. Positions only: a child keeps its own size
    /// (a grid's cells get the cell size), and the child-control and force-expand settings are not
    /// applied.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        public RectOffset padding = new RectOffset();
        public TextAnchor childAlignment;

        internal static void LayoutAll()
        {
            foreach (var g in SceneData.AllObjects(false).SelectMany(o => o.GetComponents<LayoutGroup>()).ToList())
                if (g != null && g.isActiveAndEnabled) g.Arrange();
        }

        internal virtual void Arrange() { }

        protected List<RectTransform> LayoutChildren()
        {
            var list = new List<RectTransform>();
            foreach (Transform c in transform)
            {
                var le = c.GetComponent<LayoutElement>();
                if (c.gameObject.activeSelf && c is RectTransform rt && !(le != null && le.enabled && le.ignoreLayout)) list.Add(rt);
            }
            return list;
        }

        /// <summary>Where childAlignment puts the children along x (0 left, 1 right) and y (0 top, 1 bottom).</summary>
        protected float AlignX => (int)childAlignment % 3 * 0.5f;
        protected float AlignY => (int)childAlignment / 3 * 0.5f;
    }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childForceExpandWidth = true, childForceExpandHeight = true;
        public bool childControlWidth = true, childControlHeight = true;
        public bool reverseArrangement;

        internal override void Arrange()
        {
            bool vertical = this is VerticalLayoutGroup;
            Rect r = ((RectTransform)transform).rect;
            var kids = LayoutChildren();
            if (reverseArrangement) kids.Reverse();
            float total = kids.Sum(k => vertical ? k.rect.height : k.rect.width) + spacing * Math.Max(0, kids.Count - 1);
            float innerW = r.width - padding.horizontal, innerH = r.height - padding.vertical;
            float along = vertical ? (innerH - total) * AlignY : (innerW - total) * AlignX;
            foreach (var k in kids)
            {
                Vector2 size = k.rect.size, pivot = k.pivot;
                float x, y;
                if (vertical)
                {
                    y = r.yMax - padding.top - along - size.y * (1 - pivot.y);
                    x = r.xMin + padding.left + (innerW - size.x) * AlignX + size.x * pivot.x;
                    along += size.y + spacing;
                }
                else
                {
                    x = r.xMin + padding.left + along + size.x * pivot.x;
                    y = r.yMax - padding.top - (innerH - size.y) * AlignY - size.y * (1 - pivot.y);
                    along += size.x + spacing;
                }
                k.anchoredPosition = new Vector2(x, y);
            }
        }
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0, UpperRight = 1, LowerLeft = 2, LowerRight = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { FixedColumnCount = 1, FixedRowCount = 2 }
        public Vector2 cellSize = new Vector2(100, 100), spacing;
        public Corner startCorner;
        public Axis startAxis;
        public Constraint constraint;
        public int constraintCount = 2;

        internal override void Arrange()
        {
            Rect r = ((RectTransform)transform).rect;
            var kids = LayoutChildren();
            int n = kids.Count;
            if (n == 0) return;
            float innerW = r.width - padding.horizontal, innerH = r.height - padding.vertical;
            int cols, rows;
            if (constraint == Constraint.FixedColumnCount) { cols = Math.Max(1, constraintCount); rows = (n + cols - 1) / cols; }
            else if (constraint == Constraint.FixedRowCount) { rows = Math.Max(1, constraintCount); cols = (n + rows - 1) / rows; }
            else if (startAxis == Axis.Horizontal) { cols = Math.Max(1, (int)Math.Floor((innerW + spacing.x + 0.001f) / (cellSize.x + spacing.x))); rows = (n + cols - 1) / cols; }
            else { rows = Math.Max(1, (int)Math.Floor((innerH + spacing.y + 0.001f) / (cellSize.y + spacing.y))); cols = (n + rows - 1) / rows; }
            float blockW = cols * cellSize.x + (cols - 1) * spacing.x, blockH = rows * cellSize.y + (rows - 1) * spacing.y;
            for (int i = 0; i < n; i++)
            {
                int col = startAxis == Axis.Horizontal ? i % cols : i / rows;
                int row = startAxis == Axis.Horizontal ? i / cols : i % rows;
                if (startCorner == Corner.UpperRight || startCorner == Corner.LowerRight) col = cols - 1 - col;
                if (startCorner == Corner.LowerLeft || startCorner == Corner.LowerRight) row = rows - 1 - row;
                var k = kids[i];
                k.sizeDelta = cellSize;
                k.anchorMin = k.anchorMax = new Vector2(0.5f, 0.5f);
                float x = r.xMin + padding.left + (innerW - blockW) * AlignX + col * (cellSize.x + spacing.x) + cellSize.x * k.pivot.x;
                float y = r.yMax - padding.top - (innerH - blockH) * AlignY - row * (cellSize.y + spacing.y) - cellSize.y * (1 - k.pivot.y);
                k.anchoredPosition = new Vector2(x, y);
            }
        }
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutController
    {
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio = 1;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Nothing is rebuilt on this call here; groups are placed only in the per-frame pass,
        /// unlike Unity, which rebuilds the layout under layoutRoot at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
