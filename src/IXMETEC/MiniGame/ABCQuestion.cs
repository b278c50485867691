/*
 * Shows a question on a fixed set of answer toggles, then grades the ticked toggles and reveals
 * the correction. Awake collects the toggles once. SetQuestion must run before DisplayCorrection,
 * so that each used toggle carries a correct or wrong tag. SetQuestion tags and resizes the
 * toggles by answer position and hides the extra ones. DisplayCorrection reads those tags back,
 * locks the toggles, swaps border and mark sprites, and colors the correction panel by the result.
 */
using static Veldador.Modele.Game;
using Veldador.UI;
using System;
using TMPro;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.MiniGame
{
    public class ABCQuestion : MonoBehaviour
    {
        static readonly string CorrectTag = "CorrectAnswer";
        static readonly string WrongTag = "WrongAnswer";
#pragma warning disable 0649
        [SerializeField]
        private TextMeshProUGUI QuestionText;

        [SerializeField]
        private GameObject Correction;
        [SerializeField]
        private TextMeshProUGUI CorrectionText;

        [SerializeField]
        private Sprite AnswerBoxExtended;

        [SerializeField]
        private Sprite WrongMark;
        [SerializeField]
        private Sprite CorrectMark;

        [SerializeField]
        private Sprite CorrectBorder;
        [SerializeField]
        private Sprite WrongBorder;

        [SerializeField]
        private Transform ButtonsContainer;
#pragma warning restore 0649
        private Toggle[] Toggles;

        private void Awake()
        {
            // Toggles are taken in hierarchy order, so answer i goes to the i-th toggle found
            // under the container.
            Toggles = ButtonsContainer.GetComponentsInChildren<Toggle>();
        }

        public void SetQuestion(Question question)
        {
            QuestionText.text = Utilities.NormalizeString(question.Text);
            CorrectionText.text = Utilities.NormalizeString(question.Correction);
            Correction.SetActive(false);
            int i;
            // After this loop, i equals the answer count, and the next loop hides every toggle
            // from there on.
            for (i = 0; i < question.Answers.Length; i++)
            {
                // With fewer answers than toggles, each used toggle is made wider. For example, 3
                // answers on 4 toggles turn a preferred width of 100 into 150 on the first three
                // and hide the fourth.
                if (question.Answers.Length < Toggles.Length)
                {
                    Toggles[i].GetComponent<LayoutElement>().preferredWidth *= 1.5f;
                }
                // The tag is the only record of correctness that DisplayCorrection later reads.
                Toggles[i].tag = question.Answers[i].IsCorrect ? CorrectTag : WrongTag;
            }
            for (; i < Toggles.Length; i++)
            {
                Toggles[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true when at least one ticked toggle is tagged correct; a ticked wrong toggle
        /// alongside it does not change that.
        /// </summary>
        public bool DisplayCorrection()
        {
            bool success = false;
            for (int i = 0; i < Toggles.Length; i++)
            {
                // Locks every toggle, so the answer cannot change after grading.
                Toggles[i].interactable = false;
                if (Toggles[i].isOn)
                {
                    if (Toggles[i].tag == CorrectTag)
                    {
                        success = true;
                        // The toggle's first child holds the border image, and that image's first
                        // child holds the mark image.
                        var img = Toggles[i].transform.GetChild(0).GetComponent<Image>();
                        img.sprite = CorrectBorder;
                        img.transform.GetChild(0).GetComponent<Image>().sprite = CorrectMark;
                    }
                    else
                    {
                        var img = Toggles[i].transform.GetChild(0).GetComponent<Image>();
                        img.sprite = WrongBorder;
                        img.transform.GetChild(0).GetComponent<Image>().sprite = WrongMark;
                    }
                }
                else
                {
                    // A correct answer left unticked gets only the correct border, which reveals
                    // what was missed without adding a mark.
                    if (Toggles[i].tag == CorrectTag)
                    {
                        Toggles[i].transform.GetChild(0).GetComponent<Image>().sprite = CorrectBorder;
                    }
                }
            }
            // The answer box is extended and the correction shown only when there is correction
            // text; otherwise only the toggles change.
            if (!String.IsNullOrWhiteSpace(CorrectionText.text))
            {
                transform.GetChild(0).GetComponent<Image>().sprite = AnswerBoxExtended;
                Correction.SetActive(true);
                Correction.GetComponent<Image>().color = success ? ColorReferences.LightGreen : ColorReferences.LightRed;
                CorrectionText.color = success ? ColorReferences.DarkGreen : ColorReferences.DarkRed;
            }
            return success;
        }

    }
}
