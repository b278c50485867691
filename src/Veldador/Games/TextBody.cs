/*
 * Runs a fill-in-the-blank game over a TextMeshPro body. Initialise takes the first question,
 * replaces each mark span with a placeholder and italicises bracketed text. UpdateBodyText then
 * turns the placeholders, in order, into numbered links that show the user's entries. Clicking a
 * link or pressing Tab or Shift+Tab selects a blank, shows the hidden InputField and draws a
 * blinking caret into the text. Each keystroke is checked against that blank's ';'-separated
 * accepted answers. Initialise must run before any blank is selected or the text is built, since
 * those paths read GameData.
 */
using Veldador.Runner;
using System.Collections;
using TMPro;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Veldador.Games
{
    public class TextBody : MonoBehaviour,IPointerDownHandler
    {
        [SerializeField] private TextMeshProUGUI _bodyText;
        [SerializeField] private InputField _inputField;
        /// <summary>
        /// Shown inside a blank that has no entry yet.
        /// </summary>
        [SerializeField] private string _linkTemplateEmptyString = "...";
        /// <summary>
        /// In the templates, {0} is the blank's content and {1} the correction. The padded spaces
        /// inside nobr widen the underlined area around the content.
        /// </summary>
        private string _linkTemplateNormal = "<u><b><nobr>      </nobr>{0}<nobr>       </nobr></b></u>";
        private string _linkTemplateEdit = "<color=black><u><b><nobr>  </nobr>{0}<nobr>   </nobr></b></u></color>";
        private string _linkTemplateCorrect = "<color=#94DA98FF><u><b><nobr>  </nobr>{0}<nobr>   </nobr></b></u> {1}</color>";
        private string _linkTemplateWrong = "<color=#FB8282FF><u><b><nobr>  </nobr>{0}<nobr>   </nobr></b></u></color> <color=#94DA98FF> {1} </color>";

        /// <summary>
        /// One per blank: Input holds the raw text and Valid says whether it matched an accepted
        /// answer. A slot stays null until its blank is first typed in.
        /// </summary>
        public class UserInput
        {
            public string Input;
            public bool Valid;
        }
        public UserInput[] UserInputs { get; private set; }
        public UnityEvent OnEditEnd = new UnityEvent();

        private Veldador.Modele.Game GameData;

        /// <summary>
        /// Index of the blank being edited, or -1 when none is.
        /// </summary>
        private int _currentEditingField = -1;
        private bool _caretDisplayed = false;
        /// <summary>
        /// Caret markup inserted at the input caret position. It starts empty, so nothing is drawn
        /// before the first blink tick.
        /// </summary>
        private string _caret = "";
        [SerializeField] private float _caretUpdateDuration = 0.5f;
        private float _caretUpdateCooldown = 0;
        void Start()
        {
            _caretUpdateCooldown = _caretUpdateDuration;
            _inputField.onValueChanged.AddListener(OnInputValueChanged);
            _inputField.onEndEdit.AddListener(OnInputEditEnd);
        }


        void Update()
        {
            UpdateFieldSelection();
            if (_currentEditingField < 0)
            {
                // Resetting to 0 means the first frame after a blank is selected toggles the caret
                // at once.
                _caretUpdateCooldown = 0;
                return;
            }
            else
            {
                _caretUpdateCooldown -= Time.deltaTime;
                if(_caretUpdateCooldown <= 0)
                {
                    _caretUpdateCooldown = _caretUpdateDuration;
                    // When the caret is shown, this writes alpha #00 to hide it, otherwise #FF,
                    // and then flips the flag. With the default 0.5 s, the caret is visible for
                    // 0.5 s and hidden for 0.5 s.
                    _caret = "<alpha=" + (_caretDisplayed ? "#00" : "#FF") + ">|<alpha=#FF>";
                    _caretDisplayed = !_caretDisplayed;
                }
            }
            // Rebuilt every frame while editing, so caret blinks and caret moves appear.
            UpdateBodyText();
        }

        void UpdateFieldSelection()
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // With nothing selected, Tab always goes to blank 0 (-1 plus one), and Shift is
                // ignored.
                if (_currentEditingField < 0)
                {
                    SelectNextField();
                }
                else
                {
                    if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                    {
                        SelectPreviousField();
                    }
                    else
                    {
                        SelectNextField();
                    }
                }
            }
        }

        void SelectNextField()
        {
            int index = _currentEditingField;
            index++;
            // Stops at the last blank instead of wrapping, just as SelectPreviousField stops at
            // blank 0.
            if (index >= GameData.Questions[0].Answers.Length) return;
            SelectField(index);
        }

        void SelectPreviousField()
        {
            int index = _currentEditingField;
            index--;
            if (index < 0) return;
            SelectField(index);
        }

        void SelectField(int index)
        {
            StartCoroutine(SelectField_Coroutine(index));
        }

        IEnumerator SelectField_Coroutine(int index)
        {
            // Any out-of-range index deselects, including the -1 a click returns when it hits no
            // link.
            if (index < 0 || index >= GameData.Questions[0].Answers.Length)
                index = -1;
            _currentEditingField = index;
            
            if(index != -1)
            {
                _inputField.gameObject.SetActive(true);
                EventSystem.current.SetSelectedGameObject(_inputField.gameObject);
                // Restores the blank's earlier entry. A whitespace-only entry is shown as empty.
                if (UserInputs[index] != null && !string.IsNullOrWhiteSpace(UserInputs[index].Input))
                {
                    _inputField.text = UserInputs[index].Input;
                }
                else
                {
                    _inputField.text = "";
                }
                // Update, and so the Tab handling, is paused for one frame after the field takes
                // focus. The caret then moves to the end of the text.
                enabled = false;
                yield return 0;
                enabled = true;
                _inputField.caretPosition = _inputField.text.Length;
            }
            else
            {
                _inputField.caretPosition = 0;
            }
            UpdateBodyText();
        }

        void OnInputEditEnd(string str)
        {
            OnEditEnd?.Invoke();
            // When Tab ended the edit, the index is kept so UpdateFieldSelection can step from it
            // to the next blank. Any other end deselects.
            if (!Input.GetKeyDown(KeyCode.Tab)) _currentEditingField = -1;
            // Hidden in every case. SelectField turns it on again for the next blank.
            _inputField.gameObject.SetActive(false);
            UpdateBodyText();
        }

        void OnInputValueChanged(string str)
        {
            if (_currentEditingField < 0) return;
            UserInput userInput = UserInputs[_currentEditingField];
            // The slot is created on the first keystroke.
            if (userInput == null)
                UserInputs[_currentEditingField] = userInput = new UserInput();
            userInput.Input = str;
            // Accepted variants are separated by ';'. Both sides go through
            // NormalizeStringForComparison and a case-insensitive ordinal compare. For example,
            // typing "CHATS" against "chat;chats" matches "chats" and sets Valid.
            string[] answers = GameData.Questions[0].Answers[_currentEditingField].Text.Split(';');
            string foundAnswer = null;
            for(int i = 0; i < answers.Length; i++)
                if(string.Equals(Utilities.NormalizeStringForComparison(answers[i]), Utilities.NormalizeStringForComparison(userInput.Input), System.StringComparison.OrdinalIgnoreCase))
                {
                    foundAnswer = answers[i];
                    break;
                }
            userInput.Valid = foundAnswer != null;
            UpdateBodyText();
        }

        public void Initialise(Veldador.Modele.Game gameData)
        {
            GameData = gameData;

            // Blanks and answers are paired by order. If the text has fewer spans than answers,
            // the extra answers get no link.
            UserInputs = new UserInput[GameData.Questions[0].Answers.Length];

            // Both calls rewrite GameData.Questions[0].Text in place, so the Game passed in is
            // changed. Calling Initialise again on it adds Italic's tags a second time.
            MarkBalise();

            Italic();
            
            UpdateBodyText();
        }

        void MarkBalise()
        {
            string[] strings = GameData.Questions[0].Text.Split(new string[] { "<mark" }, System.StringSplitOptions.None);
            string newtxt = strings[0];
            for (int i = 1; i < strings.Length; i++)
            {
                string[] balises = strings[i].Split(new string[] { "</mark>" }, System.StringSplitOptions.None);
                newtxt += "<mark>_____</mark>\u00A0" + balises[1];
            }
            GameData.Questions[0].Text = Utilities.NormalizeString(newtxt.Replace("<p>", "").Replace("</p>", "\n"));
        }


        void Italic()
        {
            // For example, "[note]" becomes "[<i>note</i>]": the brackets stay and only their
            // content turns italic.
            GameData.Questions[0].Text = GameData.Questions[0].Text.Replace("[", "[<i>").Replace("]", "</i>]");
        }

        public void UpdateBodyText()
        {
            // Built from the prepared question text every time, not from the current display.
            string newtext = GameData.Questions[0].Text;
            for (int i = 0; i < GameData.Questions[0].Answers.Length; i++)
            {
                UserInput input = UserInputs[i];
                string btstr = string.Format(_linkTemplateNormal, _linkTemplateEmptyString);
                // Non-empty entries in blanks other than the active one use the black edit
                // template. Blanks with no entry show the empty-string placeholder in the normal
                // template.
                if(UserInputs[i]?.Input.Length > 0 && i != _currentEditingField)
                {
                    string str = input?.Input ?? "";
                    btstr = string.Format(_linkTemplateEdit, str);
                }
                if (i == _currentEditingField)
                {
                    string str = input?.Input ?? "";
                    // The caret index refers to the raw entry, before any markup is added.
                    str = str.Insert(_inputField.caretPosition, _caret);
                    btstr = string.Format(_linkTemplateEdit, str);
                }
                // A count of 2 splits only at the first remaining placeholder, so pass i turns it
                // into link "i". With two blanks, pass 0 replaces the first and pass 1 the second.
                string[] text = newtext.Split(new string[] { "<mark>_____</mark>"}, 2, System.StringSplitOptions.None);
                if (text.Length == 2)
                {
                    newtext = text[0] + $"<link=\"{i}\">{btstr}</link>" + text[1];
                }
            }
            _bodyText.text = newtext;
        }

        public bool DisplayCorrection(int index)
        {
            // Disabling stops Update from rebuilding the text over the corrections. Calls are
            // expected in order 0, 1, 2…: index 0 starts from the prepared question text, and each
            // later index continues from the current display, replacing the first placeholder
            // still left.
            enabled = false;

            string btstr = string.Format(_linkTemplateNormal, _linkTemplateEmptyString);
            if (UserInputs[index]?.Input.Length > 0)
            {
                Veldador.Modele.Game.Question.Answer answer = GameData.Questions[0].Answers[index];
                // A wrong entry is shown in red, with the first accepted variant in green
                // parentheses. A valid entry is shown green with no correction. An empty blank
                // gets an empty red entry plus the correction.
                if (!UserInputs[index].Valid)
                {
                    string correction = answer.Text.Split(';')[0];
                    btstr = string.Format(_linkTemplateWrong,UserInputs[index].Input, "(" + correction + ")");
                }
                else
                {
                    btstr = string.Format(_linkTemplateCorrect, UserInputs[index].Input, "");
                }
            }
            else
            {
                string correction = GameData.Questions[0].Answers[index].Text.Split(';')[0];
                btstr = string.Format(_linkTemplateWrong, "", "(" + correction + ")");
            }

            string[] text;
            if (index == 0)
            {
                text = GameData.Questions[0].Text.Split(new string[] { "<mark>_____</mark>"}, 2, System.StringSplitOptions.None);
                if (text.Length == 2)
                {
                    text[0] += $"<link=\"{index}\">{btstr}</link>";
                }
            }
            else
            {
                text = _bodyText.text.Split(new string[] { "<mark>_____</mark>" }, 2, System.StringSplitOptions.None);
                if (text.Length == 2)
                {
                    text[0] += $"<link=\"{index}\">{btstr}</link>";
                }
            }
            _bodyText.text = string.Join("", text);

            // True only for a non-blank entry marked Valid.
            return UserInputs[index] != null && !string.IsNullOrWhiteSpace(UserInputs[index].Input) && UserInputs[index].Valid;
        }

        public bool IsCompleted()
        {
            bool completed = true;
            // True only when every blank has an entry marked Valid. With zero blanks it returns
            // true.
            foreach(UserInput input in UserInputs)
            {
                completed = completed && input != null && input.Valid;
            }
            return completed;
        }


        public void OnPointerDown(PointerEventData eventData)
        {
            
            // Returns -1 when the press hits no link, which SelectField treats as deselect.
            // Otherwise it returns the link's index, and links are emitted in blank order, so that
            // index is also the blank number.
            int selectedlink = TMP_TextUtilities.FindIntersectingLink(_bodyText, eventData.pressPosition, null);
            SelectField(selectedlink);
        }
    }
}
