// Stand-in for TextMesh Pro (the TMPro package shipped inside the Unity project): texts, the input
// field and the dropdown, with the same behaviour as their UnityEngine.UI counterparts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public struct TMP_LinkInfo
    {
        internal string id, text;
        public string GetLinkText() => text;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int linkCount;
        public int lineCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] float m_fontSize = 36;
        static readonly Regex links = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline);

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public FontStyles fontStyle { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool enableAutoSizing { get; set; }
        public float characterSpacing { get; set; }
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        /// <summary>
        /// Anything between angle brackets is stripped here, while TextMesh Pro strips only valid
        /// rich-text tags and shows unknown ones as text.
        /// </summary>
        public string GetParsedText() => Regex.Replace(m_text, "<[^>]+>", "");

        /// <summary>Counts characters and reads the &lt;link&gt; tags, as a mesh update would.</summary>
        public TMP_TextInfo textInfo
        {
            // The info is rebuilt on every read, and lineCount counts newline characters only,
            // whereas TextMesh Pro also counts the lines that word wrapping creates.
            get
            {
                var ms = links.Matches(m_text);
                return new TMP_TextInfo
                {
                    characterCount = GetParsedText().Length,
                    lineCount = 1 + m_text.Count(c => c == '\n'),
                    linkCount = ms.Count,
                    linkInfo = ms.Cast<Match>().Select(m => new TMP_LinkInfo { id = m.Groups[1].Value, text = m.Groups[2].Value }).ToArray(),
                };
            }
        }
        /// <summary>
        /// The body is empty, unlike TextMesh Pro, which regenerates the mesh and text info; here
        /// textInfo is already recomputed on each read.
        /// </summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    /// <summary>Finds links by index only: with no text layout, the pointer is over the host's chosen link.</summary>
    public static class TMP_TextUtilities
    {
        /// <summary>The host puts the index of the link it clicks here; -1 when the click is outside any link.</summary>
        internal static int PointedLink = -1;
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) =>
            PointedLink >= 0 && PointedLink < text.textInfo.linkCount ? PointedLink : -1;
    }

    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard = 0, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard = 0, Password = 2 }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }
        [SerializeField] protected string m_Text = "";
        [SerializeField] ContentType m_ContentType;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public Scrollbar verticalScrollbar;
        public InputType inputType;
        public int characterLimit;
        public bool richText = true;
        public bool onFocusSelectAll = true;
        public bool resetOnDeActivation = true;
        public float pointSize = 14;
        public float scrollSensitivity = 1;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();
        public int caretPosition { get; set; }
        public ContentType contentType
        {
            get => m_ContentType;
            set { m_ContentType = value; inputType = value == ContentType.Password ? InputType.Password : InputType.Standard; Show(); }
        }
        public string text { get => m_Text; set => SetText(value, true); }

        void SetText(string value, bool notify)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            Show();
            caretPosition = value.Length;
            if (notify) onValueChanged.Invoke(value);
        }
        void Show()
        {
            if (textComponent != null)
                textComponent.text = m_ContentType == ContentType.Password || inputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
        }
        public void DeactivateInputField(bool clearSelection = false) { if (hasSelection) onEndEdit.Invoke(m_Text); }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); onDeselect.Invoke(m_Text); }
        public virtual void OnSubmit(BaseEventData eventData) { onSubmit.Invoke(m_Text); }
    }

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public RectTransform template;
        public TMP_Text captionText;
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
        public void AddOptions(List<string> o) { m_Options.AddRange(o.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        /// <summary>
        /// A click does nothing in this stub, while TextMesh Pro's dropdown opens its option list
        /// from the template.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
