/*
 * Builds a question card at runtime with one toggle per answer, cloning an answer row as needed,
 * and later scores the ticked answers and shows a colored correction. SetQuestion stores the
 * question, creates the toggle and label arrays, and fills each row through SetAnswer.
 * DisplayCorrection needs those arrays and the stored question, and it hands the pass or fail
 * result to SetCorrection. Between the two calls, correctness lives only in each toggle's tag.
 */
using static Veldador.Modele.Game;
using Veldador.UI;
using TMPro;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.MiniGame
{
    public class QuizQuestion : MonoBehaviour
    {
        static readonly string CorrectTag = "CorrectAnswer";
        static readonly string WrongTag = "WrongAnswer";
#pragma warning disable 0649
        [SerializeField]
        private TextMeshProUGUI QuestionText;

        [SerializeField]
        private Sprite WrongMark;
        [SerializeField]
        private Sprite CorrectMark;

        [SerializeField]
        private Sprite CorrectBorder;
        [SerializeField]
        private Sprite WrongBorder;

        [SerializeField]
        private TextMeshProUGUI QuestionIndex;

        [SerializeField]
        private Image CorrectionBackground;
        [SerializeField]
        private TextMeshProUGUI CorrectionTitle;
        [SerializeField]
        private TextMeshProUGUI Correction;
#pragma warning restore 0649
        /// <summary>
        /// Sized and filled by SetQuestion and null until it runs, so NumberAnswers and
        /// DisplayCorrection need SetQuestion first.
        /// </summary>
        private Toggle[] Toggles;

        private TextMeshProUGUI[] AnswerLabels;

        /// <summary>
        /// Counts answer toggles for this question.
        /// </summary>
        public int NumberAnswers { get { return Toggles.Length; } }

        private Question Question;

        public void SetQuestion(Question question, int questionIndex = -1)
        {
            Question = question;
            QuestionText.text = Utilities.NormalizeString(question.Text);
            Toggles = new Toggle[question.Answers.Length];
            AnswerLabels = new TextMeshProUGUI[question.Answers.Length];
            // The default -1 hides the parent of the index label; any other value is shown as
            // text, so 3 shows "3".
            if (questionIndex == -1)
            {
                QuestionIndex.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                QuestionIndex.text = questionIndex.ToString();
            }
            for (int i = 0; i < question.Answers.Length; i++)
            {
                SetAnswer(question.Answers[i], i);
            }
            // The correction stays hidden until DisplayCorrection.
            CorrectionBackground.gameObject.SetActive(false);
        }

        /// <summary>
        /// Index 0 reuses an answer row already in the hierarchy; every later index clones child 1
        /// and appends the clone under this card.
        /// </summary>
        private void SetAnswer(Question.Answer answer, int index)
        {
            Transform answerTransform;
            if (index > 0)
            {
                answerTransform = Instantiate(transform.GetChild(1), transform, false);
            }
            else
            {
                // Takes the child just before the last one. For instance, with children text, one
                // answer row and the correction panel, that is the answer row, and the second
                // answer then clones child 1 and lands after the panel.
                answerTransform = transform.GetChild(transform.childCount - 2);
            }
            // Moving the panel back to last after each row keeps it below all the answers; in that
            // example the order becomes text, row 0, row 1, panel.
            CorrectionBackground.transform.SetAsLastSibling();
            // Within a row, child 0 is the toggle and its child 1 is the label that AnswerLabels
            // stores.
            Toggles[index] = answerTransform.GetChild(0).GetComponent<Toggle>();
            Toggles[index].tag = answer.IsCorrect ? CorrectTag : WrongTag;
            Toggles[index].transform.GetChild(1).GetComponent<TextMeshProUGUI>();
            AnswerLabels[index] = answerTransform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();
            AnswerLabels[index].text = Utilities.NormalizeString(answer.Text);
        }

        /// <summary>
        /// Score is ticked correct answers divided by correct answers plus ticked wrong ones. For
        /// example, 3 correct answers with 2 ticked and 1 wrong ticked gives 2 / 4 = 0.5. Success
        /// needs every correct answer ticked and no wrong one. With no correct answers and no wrong
        /// ticks there is nothing to miss, and the score is 1.
        /// </summary>
        public float DisplayCorrection()
        {
            float correct = 0;
            float total = 0;
            for (int i = 0; i < Toggles.Length; i++)
            {
                Toggles[i].interactable = false;
                // Every correct answer gets the correct border whether ticked or not, so missed
                // ones are revealed; only ticked ones get the mark and count toward correct.
                if (Toggles[i].tag == CorrectTag)
                {
                    var img = Toggles[i].transform.GetChild(0).GetComponent<Image>();
                    img.sprite = CorrectBorder;
                    if (Toggles[i].isOn)
                    {
                        correct++;
                        img.transform.GetChild(0).GetComponent<Image>().sprite = CorrectMark;
                    }
                    // Each correct answer counts in total even when unticked, which is what lowers
                    // the score for a miss.
                    total++;
                }
                else if (Toggles[i].tag == WrongTag) {
                    // An unticked wrong answer changes neither the count nor its sprites, and a
                    // toggle with neither tag is skipped entirely.
                    if (Toggles[i].isOn)
                    {
                        var img = Toggles[i].transform.GetChild(0).GetComponent<Image>();
                        img.sprite = WrongBorder;
                        img.transform.GetChild(0).GetComponent<Image>().sprite = WrongMark;
                        total++;
                    }                   
                }
            }
            SetCorrection(correct == total);
            // The guard avoids 0 / 0 when there are no correct answers and nothing wrong is
            // ticked.
            return total == 0 ? 1 : correct / total;
        }

        private void SetCorrection(bool success)
        {
            // With blank correction text the panel stays hidden, yet its colors are still set for
            // pass or fail.
            if (string.IsNullOrWhiteSpace(Question.Correction))
            {
                CorrectionBackground.gameObject.SetActive(false);
            }
            else
            {
                CorrectionBackground.gameObject.SetActive(true);
                Correction.text = Utilities.NormalizeString(Question.Correction);
            }
            CorrectionBackground.color = success ? ColorReferences.LightGreen : ColorReferences.LightRed;
            // The title and the text share the dark color, while the background takes the light
            // one.
            CorrectionTitle.color = Correction.color = success ? ColorReferences.DarkGreen : ColorReferences.DarkRed;
        }
    }
}
