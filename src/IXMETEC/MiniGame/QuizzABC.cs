/*
 * Shows a quiz screen for one Game record: multiple-choice questions one at a time (slug
 * quiz_simple) or true/false questions all at once (slug true_false). Display replaces any
 * previous screen and hands the new one its data and end callback, and Start then builds the UI
 * from that data. The single MainButton is rewired between validate, next and end handlers as the
 * player goes on. End turns the counters into a score, logs it, reports whether it was perfect and
 * destroys the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veldador.Modele;
using Veldador.Player;
using TMPro;
using IXMETEC;
using IXMETEC.Module;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace IXMETEC.MiniGame
{
    public class QuizzABC : MonoBehaviour
    {
        public static QuizzABC CurrentlyDisplayed;

        private Game GameData;

        private Action<bool> EndGame;

        /// <summary>
        /// A float so that CorrectAnswers / TotalAnswers in End divides in floating point; with two
        /// ints, 3 of 4 would give 0 instead of 0.75.
        /// </summary>
        private float CorrectAnswers;
        private int TotalAnswers;

        private int QuizzQeustionIndex;

        private QuizQuestion[] QuizQuestions;
        private ABCQuestion[] ABCQuestions;

        GameObject TitleField;
        TextMeshProUGUI TitleText;
        GameObject InstructionField;
        TextMeshProUGUI InstructionText;
        ScrollRect QuestionScrollRect;
        GameObject QuestionsContainer;
        Button DocumentButton;
        RectTransform DocumentButtonNumber;
        TextMeshProUGUI numberOfMedia;

        [SerializeField]
        Button MainButton;

        static GameObject Prefab;
        static GameObject PrefabRevision;
        static GameObject ABCQuestionPrefab;
        static GameObject QuizQuestionPrefab;

        /// <summary>
        /// Loads the four prefabs once; checking only Prefab treats them as loaded together.
        /// </summary>
        public static void Init()
        {
            if (Prefab != null)
            {
                return;
            }


            Prefab = Resources.Load<GameObject>("Prefabs/MiniGames/ABCQuizz/ABCQuizzPrefab");
            PrefabRevision = Resources.Load<GameObject>("Prefabs/MiniGames/ABCQuizz/ABCQuizzPrefab_Revision");
            ABCQuestionPrefab = Resources.Load<GameObject>("Prefabs/Minigames/ABCQuizz/QuestionABC");
            QuizQuestionPrefab = Resources.Load<GameObject>("Prefabs/Minigames/ABCQuizz/QuestionQuiz");
        }

        public static void Display(Game gameData, Action<bool> endGame)
        {

            Init();
            // An older screen is destroyed without its end callback being called.
            if (CurrentlyDisplayed != null)
            {
                Destroy(CurrentlyDisplayed.gameObject);
            }

            // In revision mode the screen is parented to the revision panel, keeping its local
            // layout (worldPositionStays false); otherwise the prefab becomes a root object.
            if (Module.Revision.Panel != null)
            {
                CurrentlyDisplayed = Instantiate(PrefabRevision, Module.Revision.Panel, false).GetComponent<QuizzABC>();
            }
            else
            {
                CurrentlyDisplayed = Instantiate(Prefab).GetComponent<QuizzABC>();
            }

            // Start on the new instance runs later than this, so GameData and EndGame are already
            // set when Start reads them.
            CurrentlyDisplayed.GameData = gameData;
            CurrentlyDisplayed.EndGame = endGame;
        }


        IEnumerator Start()
        {
            QuestionsContainer = transform.Find("Screen/ScrollView/Viewport/QuestionBlocksContainer").gameObject;
            QuestionScrollRect = transform.Find("Screen/ScrollView").GetComponent<ScrollRect>();

            TitleField = transform.Find("Screen/Header").gameObject;
            TitleText = TitleField.GetComponentInChildren<TextMeshProUGUI>();
            InstructionField = transform.Find("Screen/Instructions").gameObject;
            InstructionText = InstructionField.GetComponentInChildren<TextMeshProUGUI>();

            DocumentButton = transform.Find("Screen/DocumentButton").GetComponent<Button>();
            DocumentButtonNumber = DocumentButton.transform.Find("Number").GetComponent<RectTransform>();
            numberOfMedia = DocumentButtonNumber.GetComponentInChildren<TextMeshProUGUI>();

            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.sortingOrder = Parameters.UISortOrder.Quizz;
            }

            StartCoroutine(UpdateScrollViewSize());


            // The player takes input focus with a condition that becomes true once no quiz screen
            // is displayed, that is after End or Hide destroys it.
            Veldador.Player.VeldadorPlayer.Instance.TakeFocusOnInput(() =>
            {
                return CurrentlyDisplayed == null;
            });
            IXMETEC.UI.Phone.Instance.Hide();

            DocumentOrImage();

            // Any other slug leaves the question area empty and the button with no listener.
            switch (GameData.gameType.Slug)
            {
                case "quiz_simple":
                    QuizSimple();
                    break;
                case "true_false":
                    TrueFalse();
                    break;

                default: break;
            }

            // The screen stays fully transparent for two frames, covering the first passes of the
            // layout coroutines, then the group is removed.
            CanvasGroup cg = gameObject.AddComponent<CanvasGroup>();
            cg.alpha = 0;
            yield return 0;
            yield return 0;
            Destroy(cg);
        }

        IEnumerator UpdateScrollViewSize()
        {
            // Only a canvas with a CanvasScaler gets the height limit; otherwise MaxSize is left
            // untouched.
            if (GetComponent<CanvasScaler>() == null)
            {
                yield break;
            }

            IXMETEC.UI.FitterScrollView fsv = transform.Find("Screen/ScrollView").GetComponent<IXMETEC.UI.FitterScrollView>();
            VerticalLayoutGroup vlg = transform.Find("Screen").GetComponent<VerticalLayoutGroup>();
            fsv.VerticalFitter = true;

            RectTransform TitleRT = TitleField.GetComponent<RectTransform>();

            RectTransform ButtonRT = transform.Find("Screen/Button").GetComponent<RectTransform>();



            // this compares equal to null in Unity once the object is destroyed, which ends the
            // loop.
            while (this != null)
            {
                // Recomputed every frame, so screen resizes apply. Example: height 1080, padding
                // 20 and 20, spacing 10, title 80, button 60 gives 1080 - 200 - 40 - 30 - 80 - 60
                // = 670.
                fsv.MaxSize.y = Screen.height - 200 - vlg.padding.top - vlg.padding.bottom
                - vlg.spacing * 3
                - TitleRT.rect.height - ButtonRT.rect.height;
                yield return 0;
            }
        }

        void TitleInstructions()
        {
            // The literal string null counts as a missing title and hides the header.
            if (!string.IsNullOrWhiteSpace(GameData.Title) && GameData.Title != "null")
            {
                TitleText.text = IXMETEC.Tools.Utilities.NormalizeString(GameData.Title);
            }
            else
            {
                TitleField.SetActive(false);
            }

            if (!string.IsNullOrWhiteSpace(GameData.Instruction) && GameData.Instruction != "null")
            {
                InstructionText.text = IXMETEC.Tools.Utilities.NormalizeString(GameData.Instruction);
            }
            else
            {
                InstructionField.SetActive(false);
            }
        }

        void QuizSimple()
        {

            MainButton.onClick.AddListener(ValidateQuiz);
            // With answers hidden there is no correction step, so the button reads Continuer from
            // the start.
            if (GameData.HideAnswers == true)
            {
                MainButton.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Continuer";
            }
            else
            {
                MainButton.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Valider";
            }

            TitleInstructions();

            QuizQuestions = new QuizQuestion[GameData.Questions.Length];

            // A lone question gets -1 instead of a position; with three questions they get 1, 2
            // and 3.
            bool neednumbers = GameData.Questions.Length > 1;

            for (int i = 0; i < GameData.Questions.Length; i++)
            {
                Game.Question question = GameData.Questions[i];

                QuizQuestions[i] = Instantiate(QuizQuestionPrefab, QuestionsContainer.transform).GetComponent<QuizQuestion>();
                if (neednumbers)
                {
                    QuizQuestions[i].SetQuestion(question, i + 1);
                }
                else
                {
                    QuizQuestions[i].SetQuestion(question, -1);
                }

                // Only the first question starts visible; NextQuizQuestion reveals the others one
                // by one.
                QuizQuestions[i].gameObject.SetActive(i == 0);

            }

            ForceRebuild();
        }

        void TrueFalse()
        {
            QuestionsContainer.transform.GetChild(0).gameObject.SetActive(true);
            MainButton.onClick.AddListener(ValidateTrueFalse);
            MainButton.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Valider";


            TitleInstructions();

            // Preset to the question count, but ValidateTrueFalse resets it to 0 before counting.
            CorrectAnswers = GameData.Questions.Length;
            ABCQuestions = new ABCQuestion[GameData.Questions.Length];
            for (int i = 0; i < GameData.Questions.Length; i++)
            {
                Game.Question question = GameData.Questions[i];

                ABCQuestions[i] = Instantiate(ABCQuestionPrefab, QuestionsContainer.transform).GetComponent<ABCQuestion>();
                ABCQuestions[i].SetQuestion(question);
            }

        }

        void DocumentOrImage()
        {
            Game.Media[] m = GameData.Medias;
            // The button is hidden when the list is empty or its first entry has no id; later
            // entries are not checked.
            if (m.Length == 0 || m[0] == null || m[0].id == null)
            {
                DocumentButton.gameObject.SetActive(false);
                return;
            }

            VeldadorMedia[] medias = new VeldadorMedia[GameData.Medias.Length];

            int i = 0;
            for (i = 0; i < GameData.Medias.Length; i++)
            {
                medias[i] = GameData.Medias[i].Media;
            }

            // After the loop i equals the media count, so the badge appears only for two or more
            // documents, e.g. showing 3.
            if (i > 1)
            {
                DocumentButtonNumber.gameObject.SetActive(true);
                numberOfMedia.text = i.ToString();
            }
            else
            {
                DocumentButtonNumber.gameObject.SetActive(false);
            }

            // The reader is created tied to the document button and hidden at once; End and Hide
            // both call DocumentReader.Clear when the quiz closes.
            Module.DocumentReader.DisplayMultiple(medias, DocumentButton).Hide();
        }

        void ForceRebuild()
        {
            StartCoroutine(ForceRebuild_Coroutine());
        }

        IEnumerator ForceRebuild_Coroutine()
        {
            // Waits one frame so the newly instantiated question blocks are in the hierarchy
            // before the first child's layout is rebuilt.
            yield return 0;
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.GetChild(0).GetComponent<RectTransform>());
        }

        void ValidateTrueFalse()
        {

            CorrectAnswers = 0;
            TotalAnswers = ABCQuestions.Length;
            for (int i = 0; i < ABCQuestions.Length; i++)
            {
                if (ABCQuestions[i].DisplayCorrection())
                    CorrectAnswers++;
            }
            if (GameData.HideAnswers == true)
            {
                End();
            }
            else
            {
                // The listener swap makes the next click end the game instead of validating again.
                MainButton.onClick.RemoveListener(ValidateTrueFalse);
                MainButton.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Continuer";
                MainButton.onClick.AddListener(End);
            }

        }
        async void ValidateQuiz()
        {
            TotalAnswers++;
            CorrectAnswers += QuizQuestions[QuizzQeustionIndex].DisplayCorrection();
            // Without corrections the click moves straight on: to the next question, or to End
            // after the last one.
            if (GameData.HideAnswers == true)
            {
                if (QuizzQeustionIndex < QuizQuestions.Length - 1)
                {
                    NextQuizQuestion();
                }
                else
                {
                    End();
                }
            }
            else
            {
                // With corrections the same button becomes Continuer and is rewired to the next
                // question or, on the last one, to End.
                MainButton.onClick.RemoveListener(ValidateQuiz);
                MainButton.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Continuer";
                if (QuizzQeustionIndex < QuizQuestions.Length - 1)
                {
                    MainButton.onClick.AddListener(NextQuizQuestion);
                }
                else
                {
                    MainButton.onClick.AddListener(End);
                }
                // The click handler returns at this await; the scroll to the bottom runs in a
                // later continuation, after the correction has changed the content.
                await Task.Delay(1);
                UnityEngine.UI.Extensions.ScrollRectExtensions.ScrollToBottom(QuestionScrollRect);
            }
        }

        void NextQuizQuestion()
        {
            QuizQuestions[QuizzQeustionIndex].gameObject.SetActive(false);
            QuizzQeustionIndex++;
            QuizQuestions[QuizzQeustionIndex].gameObject.SetActive(true);
            // In reveal mode the button goes back to Valider and ValidateQuiz; with hidden answers
            // ValidateQuiz stays attached throughout.
            if (GameData.HideAnswers != true)
            {
                MainButton.transform.GetComponentInChildren<TextMeshProUGUI>().text = "Valider";
                MainButton.onClick.RemoveListener(NextQuizQuestion);
                MainButton.onClick.AddListener(ValidateQuiz);
            }
        }

        void End()
        {
            DocumentReader.Clear();
            float score = 0;
            // With no answers the score stays 0 instead of dividing by zero.
            if (TotalAnswers > 0)
            {
                score = CorrectAnswers / TotalAnswers;
            }

            // The score is logged with the game id; both the success and the error handler ignore
            // their argument.
            Veldador.Modele.Log.Game(GameData.id, score).Then((ParsedJson json) =>
            {
            }).Catch((Exception err) =>
            {
            });

            if (EndGame != null)
            {
                // Reports true only for a perfect score: 4 of 4 gives 1 and true, 3 of 4 gives
                // 0.75 and false.
                EndGame(score == 1);
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Closes the current screen without logging a score or calling the end callback.
        /// </summary>
        public static void Hide()
        {
            if (CurrentlyDisplayed != null)
            {
                DocumentReader.Clear();
                Destroy(CurrentlyDisplayed.gameObject);
            }
        }
    }
}
