/*
 * Builds a form from an array of Field descriptions, either instantiating one prefab per field or,
 * when Custom is set, binding each field to the existing child at the same index. SetForm clears
 * the old children, resets the TabSelect list and dispatches each field by type, so interactive
 * elements join that list in field order, which Disable and Enable later walk. A
 * UniqueSubmitButton field becomes the button Submit presses, which Return or keypad Enter
 * triggers while the component is enabled. A UniqueError field supplies the icon and text that
 * SetErrorField and HideError drive. The prefabs are loaded from Resources once and shared by
 * every form through static fields.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class Form : MonoBehaviour
    {
        /// <summary>
        /// Which members are read depends on type: Title uses text; InputField uses text,
        /// stringAction, icon, infoPredicat and inputText; Option uses text, icon and action;
        /// Button and UniqueSubmitButton use text and action; Blank uses only Height; UniqueError
        /// and Separator use none.
        /// </summary>
        public struct Field
        {
            public FieldType type;
            public string text;
            public string inputText;
            public UnityAction action;
            public UnityAction<string> stringAction;
            public System.Func<string, bool> infoPredicat;
            public Sprite icon;
            /// <summary>
            /// Width or Height of zero or less falls back to a flexible width and a preferred
            /// height of 30 in SetLayoutElement.
            /// </summary>
            public int Width;
            public int Height;
        }
        public enum FieldType
        {
            Title,
            InputField,
            Option,
            Button,
            /// <summary>
            /// SubmitButton is overwritten by each such field, so with several the last one is what
            /// Submit presses.
            /// </summary>
            UniqueSubmitButton,
            UniqueError,
            Blank,
            Separator
        }

        /// <summary>
        /// Static, so every Form shares one set of loaded prefabs; whether FormPrefab is null
        /// decides whether all six are loaded.
        /// </summary>
        private static GameObject FormPrefab;
        private static GameObject FormTitlePrefab;
        private static GameObject FormInputFieldPrefab;
        private static GameObject FormOptionPrefab;
        private static GameObject FormButtonPrefab;
        private static GameObject FormSeparatorPrefab;
        /// <summary>
        /// When set, the children are kept and the field at index i binds to child i directly, so
        /// Blank and Separator entries, which build nothing here, still take up an index.
        /// </summary>
        [SerializeField] bool Custom;

        private Transform MainForm;
        private Image ErrorIcon;
        private TextMeshProUGUI ErrorText;

        private Button SubmitButton;
        private TabSelect m_TabSelect;

        void Awake()
        {
            if (FormPrefab == null)
            {
                FormPrefab = Resources.Load<GameObject>("Prefabs/UI/Form/Form");
                FormInputFieldPrefab = Resources.Load<GameObject>("Prefabs/UI/Form/FormInputField");
                FormTitlePrefab = Resources.Load<GameObject>("Prefabs/UI/Form/FormTitle");
                FormOptionPrefab = Resources.Load<GameObject>("Prefabs/UI/Form/FormOption");
                FormButtonPrefab = Resources.Load<GameObject>("Prefabs/UI/Form/FormButton");
                FormSeparatorPrefab = Resources.Load<GameObject>("Prefabs/UI/Form/FormSeparator");
            }

            MainForm = transform;
            // SetForm, the Create methods, Disable and Enable all use m_TabSelect without a null
            // check, so a TabSelect must sit on the same object.
            m_TabSelect = GetComponent<TabSelect>();
        }

        // Update is called once per frame
        void Update()
        {
            // Disable turns this component off, which is what stops Enter from submitting a
            // disabled form.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                Submit();
            }
        }

        public void SetForm(Field[] fields)
        {
            // Delete old elements. A Custom form keeps its children, which the fields bind to.
            for (int i = MainForm.childCount - 1; i >= 0 && !Custom; i--)
            {
                // Destroy is deferred to the end of the frame, so the old children stay in the
                // hierarchy while the new ones are appended after them in this call.
                GameObject.Destroy(MainForm.GetChild(i).gameObject);
            }

            // Cleared before rebuilding so the list holds only this call's elements, in field
            // order, for tabbing and for Disable and Enable.
            m_TabSelect.selectables.Clear();

            // Instantiate new ones
            for (int i = 0; i < fields.Length; i++)
            {
                switch (fields[i].type)
                {
                    case FieldType.Title:
                        CreateTitle(fields[i], i);
                        break;
                    case FieldType.InputField:
                        CreateInputField(fields[i], i);
                        break;
                    case FieldType.Option:
                        CreateOption(fields[i], i);
                        break;
                    case FieldType.Button:
                        CreateButton(fields[i], i);
                        break;
                    case FieldType.UniqueSubmitButton:
                        CreateUniqueSubmitButton(fields[i], i);
                        break;
                    case FieldType.UniqueError:
                        // Only the index is passed; the field's text and layout values are ignored
                        // for the error row.
                        CreateUniqueError(i);
                        break;
                    case FieldType.Blank:
                        CreateBlank(fields[i]);
                        break;
                    case FieldType.Separator:
                        CreateSeparator();
                        break;
                    default:
                        break;
                }
            }
        }

        private void CreateTitle(Field title, int i = -1)
        {
            Transform t;
            if (Custom)
            {
                t = MainForm.GetChild(i);
            }
            else
            {
                t = Instantiate(FormTitlePrefab, MainForm, false).transform;
            }

            // The prefab or custom child must have a child named Text and a LayoutElement on its
            // root.
            TextMeshProUGUI tmpro = t.Find("Text").GetComponent<TextMeshProUGUI>();
            tmpro.text = title.text;
            SetLayoutElement(title, t.GetComponent<LayoutElement>());
        }

        private void CreateInputField(Field inputField, int i = -1)
        {
            Transform t;
            if (Custom)
            {
                t = MainForm.GetChild(i);
            }
            else
            {
                t = Instantiate(FormInputFieldPrefab, MainForm, false).transform;
            }

            // SetContent wires the placeholder, password mode and info line and returns the
            // InputField, which then joins the tab order.
            InputField input = t.GetComponent<FormInputField>().SetContent(inputField.text, inputField.stringAction, inputField.icon, inputField.infoPredicat, inputField.inputText);
            m_TabSelect.selectables.Add(input);
            SetLayoutElement(inputField, t.GetComponent<LayoutElement>());
        }

        private void CreateOption(Field option, int i = -1)
        {
            Transform t;
            if (Custom)
            {
                t = MainForm.GetChild(i);
            }
            else
            {
                t = Instantiate(FormOptionPrefab, MainForm, false).transform;
            }

            Image icon = t.Find("Icon").GetComponent<Image>();
            if (option.icon != null)
            {
                icon.sprite = option.icon;
            }
            else
            {
                // Without a sprite the Icon child is hidden rather than left with the prefab's
                // image.
                icon.gameObject.SetActive(false);
            }
            Button option_button = t.GetComponent<Button>();
            // AddListener appends, so on a Custom form, whose children persist across SetForm
            // calls, each call adds one more handler to the same button.
            option_button.onClick.AddListener(option.action);
            TextMeshProUGUI text = option_button.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            text.text = option.text;
            m_TabSelect.selectables.Add(option_button);
            SetLayoutElement(option, t.GetComponent<LayoutElement>());
        }

        private void CreateButton(Field buttonField, int i = -1)
        {
            Transform t;
            if (Custom)
            {
                // Button rows wrap the Button in their first child, so the LayoutElement is read
                // from the wrapper through t.parent.
                t = MainForm.GetChild(i).GetChild(0);
            }
            else
            {
                t = Instantiate(FormButtonPrefab, MainForm, false).transform.GetChild(0);
            }

            Button button = t.GetComponent<Button>();
            button.onClick.AddListener(buttonField.action);
            TextMeshProUGUI text = button.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            text.text = buttonField.text;
            m_TabSelect.selectables.Add(button);
            SetLayoutElement(buttonField, t.parent.GetComponent<LayoutElement>());

        }

        private void CreateUniqueSubmitButton(Field buttonField, int i = -1)
        {
            Transform t;
            if (Custom)
            {
                t = MainForm.GetChild(i).GetChild(0);
            }
            else
            {
                t = Instantiate(FormButtonPrefab, MainForm, false).transform.GetChild(0);
            }

            Button button = t.GetComponent<Button>();
            button.onClick.AddListener(buttonField.action);
            TextMeshProUGUI text = button.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            text.text = buttonField.text;
            // Kept so Submit, and through it the Enter key, can invoke this button's onClick.
            SubmitButton = button;
            m_TabSelect.selectables.Add(button);
            SetLayoutElement(buttonField, t.parent.GetComponent<LayoutElement>());
        }

        private void CreateUniqueError(int i = -1)
        {
            Transform t;
            if (Custom)
            {
                t = MainForm.GetChild(i);
            }
            else
            {
                // The error row reuses the option prefab for its Icon and Text children, and both
                // stay hidden until SetErrorField is called.
                t = Instantiate(FormOptionPrefab, MainForm, false).transform;
            }

            ErrorIcon = t.Find("Icon").GetComponent<Image>();
            ErrorText = t.Find("Text").GetComponent<TextMeshProUGUI>();
            HideError();
        }

        private void CreateBlank(Field field)
        {
            if (Custom)
                return;
            
            GameObject space = new GameObject("Blank");
            space.transform.SetParent(MainForm);
            // A positive Height gives the spacer a fixed preferred height; otherwise
            // flexibleHeight 1 lets it absorb the leftover space.
            if (field.Height > 0)
            {
                LayoutElement le = space.AddComponent<LayoutElement>();
                le.preferredHeight = field.Height;
            }
            else
            {
                LayoutElement le = space.AddComponent<LayoutElement>();
                le.flexibleHeight = 1;
            }
        }

        private void CreateSeparator()
        {
            if (Custom)
                return;

            Instantiate(FormSeparatorPrefab, MainForm, false);
        }

        /// <summary>
        /// With Width &gt; 0, flexibleWidth -1 turns flexing off so the preferred width governs;
        /// otherwise the element flexes. For example Width 200 and Height 0 give preferredWidth
        /// 200, no flex and preferredHeight 30.
        /// </summary>
        private void SetLayoutElement(Field field, LayoutElement le)
        {
            if (field.Width > 0)
            {
                le.flexibleWidth = -1;
                le.preferredWidth = field.Width;
            }
            else
            {
                le.flexibleWidth = 1;
                le.preferredWidth = field.Width;
            }

            if (field.Height > 0)
            {
                le.preferredHeight = field.Height;
            }
            else
            {
                le.preferredHeight = 30;
            }
        }

        // Can only call if there was a Unique Error in the Form
        public void SetErrorField(string text, Color color, Sprite icon = null)
        {
            // Only the text object is activated; the icon gets the color and, if one is given, the
            // sprite, but its active state is left unchanged.
            ErrorText.gameObject.SetActive(true);

            ErrorText.text = text;
            ErrorText.color = ErrorIcon.color = color;
            if (icon != null)
                ErrorIcon.sprite = icon;
        }

        public void HideError()
        {
            // The null checks let this be called on forms that have no error row.
            if (ErrorIcon != null)
                ErrorIcon.gameObject.SetActive(false);
            if (ErrorText != null)
                ErrorText.gameObject.SetActive(false);
        }

        public void Submit()
        {
            // Does nothing when no UniqueSubmitButton field was built.
            if (SubmitButton != null)
            {
                SubmitButton.onClick.Invoke();
            }
        }
        public void Disable()
        {
            // Turning this component off stops Update's Enter handling, and each element in the
            // tab list is then made non-interactable.
            this.enabled = false;
            
            for(int i = 0; i < m_TabSelect.selectables.Count; i++)
            {
                m_TabSelect.selectables[i].interactable = false;
            }
        }
        public void Enable()
        {
            // Every element in the tab list is set back to interactable, whatever its state was
            // before Disable.
            this.enabled = true;

            for(int i = 0; i < m_TabSelect.selectables.Count; i++)
            {
                m_TabSelect.selectables[i].interactable = true;
            }
        }
    }
}
