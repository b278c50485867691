/*
 * Runs a word-reordering quiz. Display keeps at most one instance and hands it the game data;
 * Start opens the attached media and calls Load, which lays out one numbered slot and one card per
 * question in shuffled order. Drag handlers swap a card with the neighbouring slot it passes.
 * CheckSolution scores each slot, and ShowSolution and Revert move the cards to the answer and
 * back. SubmitAnswer logs the score, reports success to the caller and destroys the quiz.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using Veldador.Modele;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using DragDrop.WordQuizScripts;
using IXMETEC.Module;
using IXMETEC.UI;
using IXMETEC.Tools;
using System.Linq;

namespace DragDrop
{
	public class WordQuiz : MonoBehaviour
	{
		public static WordQuiz CurrentlyDisplayed;
		
		Game GameData;
		Action<bool> EndGame;

		[Header("References")]
		public Canvas quizCanvas;
		[Space(10)]
		public Transform answersHolder;
		public Transform answersOutlineHolder;
		[Space(10)]
		public WordOutlineGUI outlineGUIPrefab;
		public WordAnswerGUI answerGUIPrefab;
		[Space(10)]
		public TextMeshProUGUI titleText;
		public TextMeshProUGUI descriptionText;
		public Button DocumentButton;
		RectTransform DocumentButtonNumber;
		TextMeshProUGUI numberOfMedia;
		[Space(10)]
		public Scrollbar scrollbarVertical;
		[Space(10)]
		public TextMeshProUGUI correctText;
		public TextMeshProUGUI falseText;
		[Space(10)]
		public Transform hideCorrectionButton;
		public Transform seeCorrectionButton;
		public Button recheckButton;
		public Transform correctionButtonsPanel;
		public Transform continueButton;
		public Transform finishButton;

		bool showingCorrectSolution;
		bool success;

		[Space(10)]
		List<WordOutlineGUI> outlineList = new List<WordOutlineGUI>();
		List<WordAnswerGUI> answerList = new List<WordAnswerGUI>();
		/// <summary>
		/// The slot each card held before ShowSolution, so that Revert can put it back.
		/// </summary>
		Dictionary<WordAnswerGUI, int> lastState = new Dictionary<WordAnswerGUI, int>();
		/// <summary>
		/// Filled by CheckSolution and read by SubmitAnswer to compute the logged score.
		/// </summary>
		int CorrectAnswers;
		int TotalAnswers;

		private static GameObject Prefab;
		private static GameObject PrefabRevision;

		/// <summary>
		/// Objects shown only while a card is dragged; they are hidden at start and after each
		/// drop.
		/// </summary>
		private DragDrop.UI.GUIMouseInteraction[] Concealers;
		
		public static void Init()
		{
			if (Prefab != null) return;
			
			Prefab = Resources.Load<GameObject>("Prefabs/MiniGames/Reorder/WordQuiz");
			PrefabRevision = Resources.Load<GameObject>("Prefabs/MiniGames/Reorder/WordQuizRevision");
		}

		private void Awake()
		{
			// The sort order is applied only when the first child carries a Canvas.
			Canvas mainCanvas = transform.GetChild(0).GetComponent<Canvas>();
			if(mainCanvas != null)
			{
				mainCanvas.sortingOrder = IXMETEC.Parameters.UISortOrder.WordReorder;
			}
			lb_Bird.TakeFocusOnSounds(()=>this != null);

			// Collects the drag-time objects from the great-grandparent of the outline holder's
			// parent.
			Concealers = answersOutlineHolder.transform.parent.parent.parent.GetComponentsInChildren<DragDrop.UI.GUIMouseInteraction>();
			ToggleConcealers(false);

			DocumentButtonNumber = DocumentButton.transform.Find("Number").GetComponent<RectTransform>();
			numberOfMedia = DocumentButtonNumber.GetComponentInChildren<TextMeshProUGUI>();
		}
		
		/// <summary>
		/// Start runs after Display has assigned GameData, so the media and questions can be read
		/// here.
		/// </summary>
		void Start()
		{
			Phone.Instance.Hide();
			// Once: Load runs again on "Réessayer", and a second call would open a second reader.
			DocumentOrImage();
			Load();
		}

		public static void Display(Game gameData, Action<bool> endGame)
		{
			Init();

			if(CurrentlyDisplayed != null) Destroy(CurrentlyDisplayed.gameObject);

			CurrentlyDisplayed = Instantiate(Prefab).GetComponent<WordQuiz>();
			CurrentlyDisplayed.GameData = gameData;
			CurrentlyDisplayed.EndGame = endGame;
			
			// The coroutine runs on the new instance and loops every frame until that instance is
			// destroyed.
			CurrentlyDisplayed.StartCoroutine(CurrentlyDisplayed.UpdateScrollViewSize());
		}

		/// <summary>
		/// Each frame, caps the height of the word scroll view. The cap is the reference height
		/// minus a 200-unit margin, the padding, three spacings, the title, the instructions, the
		/// result panel when visible, and the button row. Example: 1080 - 200 - 40 - 30 - 60 - 80 -
		/// 70 = 600 when the result panel is hidden.
		/// </summary>
		IEnumerator UpdateScrollViewSize()
		{
			CanvasScaler canvas = transform.GetChild(0).GetComponent<CanvasScaler>();
			if(canvas == null) yield break;

			Transform panel = transform.Find("Canvas/Panel/Panel");
			FitterScrollView fsv = panel.Find("Words/Scroll View").GetComponent<FitterScrollView>();
			VerticalLayoutGroup vlg = panel.GetComponent<VerticalLayoutGroup>();

			fsv.VerticalFitter = true;

			RectTransform TitleRT = titleText.GetComponent<RectTransform>();
			RectTransform InstructionsRT = descriptionText.GetComponent<RectTransform>();

			RectTransform CorrectionRT = correctText.transform.parent.GetComponent<RectTransform>();
			RectTransform ButtonRT = continueButton.transform.parent.GetComponent<RectTransform>();

			while(this != null)
			{
				fsv.MaxSize.y = canvas.referenceResolution.y - 200
				                - vlg.padding.top - vlg.padding.bottom - vlg.spacing*3
				                - TitleRT.rect.height - InstructionsRT.rect.height
				                - ( CorrectionRT.gameObject.activeSelf ? CorrectionRT.rect.height - vlg.spacing : 0 )
				                - ButtonRT.rect.height;
				yield return 0;
			}
		}

		/// <summary>
		/// Resets the quiz to an unanswered state: old cards are destroyed, buttons and texts are
		/// reset, new shuffled cards are built, and the list scrolls to the top (scrollbar value
		/// 1).
		/// </summary>
		public void Load()
		{
			if(quizCanvas != null) quizCanvas.gameObject.SetActive(true);

			ClearAnswers();
			InitialSetup();
			CreateAnswers();

			scrollbarVertical.value = 1;
		}

		/// <summary>
		/// Hides the document button when the first media entry is missing. Otherwise it shows a
		/// count badge only for more than one media, and gives the media to the document reader,
		/// which starts hidden.
		/// </summary>
		void DocumentOrImage()
		{
			if(GameData.Medias.Length == 0 || GameData.Medias[0] == null || GameData.Medias[0].id == null)
			{
				DocumentButton.gameObject.SetActive(false);
				return;
			}

			VeldadorMedia[] medias = new VeldadorMedia[GameData.Medias.Length];
			int singleMedia = 0;

			for (singleMedia = 0; singleMedia < GameData.Medias.Length; singleMedia++)
			{
				medias[singleMedia] = GameData.Medias[singleMedia].Media;
			}
			if(singleMedia > 1) 
			{
				DocumentButtonNumber.gameObject.SetActive(true);
				numberOfMedia.text = singleMedia.ToString();
			}
			else DocumentButtonNumber.gameObject.SetActive(false);

			DocumentReader.DisplayMultiple(medias, DocumentButton).Hide();
		}

		/// <summary>
		/// In the outline holder only slot children are destroyed, so its other children survive;
		/// every child of the answers holder is destroyed.
		/// </summary>
		void ClearAnswers()
		{
			if(answersOutlineHolder.childCount > 0)
			{
				for(int tmp_i = answersOutlineHolder.childCount - 1; tmp_i >= 0; tmp_i--)
				{
					if(answersOutlineHolder.GetChild(tmp_i).GetComponent<WordOutlineGUI>() != null) Destroy(answersOutlineHolder.GetChild(tmp_i).gameObject);
				}
			}

			if(answersHolder.childCount > 0)
			{
				for(int tmp_i = answersHolder.childCount - 1; tmp_i >= 0; tmp_i--)
				{
					Destroy(answersHolder.GetChild(tmp_i).gameObject);
				}
			}
		}

		/// <summary>
		/// Restores flags, texts and buttons and empties the card lists. The objects themselves are
		/// destroyed by ClearAnswers.
		/// </summary>
		void InitialSetup()
		{
			success = false;
			showingCorrectSolution = false;
			falseText.color = new Color32(185, 0, 0, 255);
			outlineList.Clear();
			answerList.Clear();

			continueButton.gameObject.SetActive(true);
			finishButton.gameObject.SetActive(false);

			correctionButtonsPanel.gameObject.SetActive(false);
			recheckButton.interactable = true;
			hideCorrectionButton.gameObject.SetActive(false);
			seeCorrectionButton.gameObject.SetActive(true);

			falseText.transform.parent.gameObject.SetActive(false);
			falseText.gameObject.SetActive(false);
			correctText.gameObject.SetActive(false);
		}

		/// <summary>
		/// Slot j is labelled j+1, has Index j, and gets the card for question shuffledList[j].
		/// With order [2,0,1], slot 0 holds question 2. The quiz is solved when each question index
		/// sits in the slot with the same index.
		/// </summary>
		void CreateAnswers()
		{
			titleText.text = IXMETEC.Tools.Utilities.NormalizeString(GameData.Title);
			descriptionText.text = IXMETEC.Tools.Utilities.NormalizeString(GameData.Instruction);

			int tmp_i = 1;
			List<int> shuffledList = new List<int>();
			for(int tmp_j = 0; tmp_j < GameData.Questions.Length; tmp_j++)
			{
				shuffledList.Add(tmp_j);
			}
			Shuffle(ref shuffledList);

			for(int tmp_j = 0; tmp_j < shuffledList.Count; tmp_j++)
			{
				int questionIndex = shuffledList[tmp_j];

				WordOutlineGUI wordOutline = Instantiate(outlineGUIPrefab, answersOutlineHolder);
				wordOutline.SetIndex(tmp_i-1);

				WordAnswerGUI wordAnswer = Instantiate(answerGUIPrefab, answersHolder);

				outlineList.Add(wordOutline);
				answerList.Add(wordAnswer);

				wordAnswer.text.text = GameData.Questions[questionIndex].Text;
				wordAnswer.text.ForceMeshUpdate();
				wordAnswer.transform.localPosition = Vector3.zero;
				wordAnswer.Initialize(wordOutline, questionIndex);

				wordAnswer.onDragged += OnAnswerDragged;
				wordAnswer.onDropped += OnAnswerDropped;

				wordOutline.text.text = tmp_i.ToString();
				tmp_i++;
			}
		}
		
		/// <summary>
		/// Repeats the shuffle until some position differs from its own index, so a list of two or
		/// more never starts solved. For example, [0,1,2] is rejected and [1,0,2] is accepted.
		/// Lists of zero or one item are accepted after one pass.
		/// </summary>
		void Shuffle(ref List<int> list)
		{
			bool shuffled = list.Count < 2;
			do 
			{
				IXMETEC.Tools.Utilities.Shuffle(ref list);
				
				for(int tmp_i = 0; tmp_i < list.Count; tmp_i++)
				{
					if(list[tmp_i] != tmp_i)
					{
						shuffled = true;
						break;
					}
				}
			} while (!shuffled);
		}
		
		/// <summary>
		/// Checks only the slots just above and below the dragged card's slot. If the card rises
		/// above the slot above, or falls below the slot below, it silently takes that slot and
		/// that slot's card glides into the vacated one. Example: a card in slot 2 dragged above
		/// slot 1 takes slot 1, and the card from slot 1 moves to slot 2.
		/// </summary>
		void OnAnswerDragged(WordAnswerGUI dragDrop)
		{
			ToggleConcealers(true);

			
			int index = dragDrop.Outline.Index;
			// Maps each slot index to the card now in it; the map is rebuilt on every drag event.
			Dictionary<int, WordAnswerGUI> dictionary = new Dictionary<int, WordAnswerGUI>();
			foreach (WordAnswerGUI answer in answerList)
			{
				dictionary.Add(answer.Outline.Index, answer);
			}

			for(int tmp_i = 0; tmp_i < outlineList.Count; tmp_i++)
			{
				if(tmp_i != index && Mathf.Abs(tmp_i - index) <= 1)
				{
					if(dragDrop.transform.position.y > outlineList[tmp_i].transform.position.y && tmp_i - index == -1) 
					{	
						WordOutlineGUI from = dragDrop.Outline;
						dragDrop.ChangeOutlineSilent(outlineList[tmp_i]);
						dictionary[tmp_i].UpdateOutline(from);
						return;
					}
					else if(dragDrop.transform.position.y < outlineList[tmp_i].transform.position.y && tmp_i - index == 1) 
					{	
						WordOutlineGUI from = dragDrop.Outline;
						dragDrop.ChangeOutlineSilent(outlineList[tmp_i]);
						dictionary[tmp_i].UpdateOutline(from);
						return;
					}
				}
			}
		}

		void OnAnswerDropped(WordAnswerGUI dragDrop)
		{
			ToggleConcealers(false);
			// Setting the same slot again moves the drag home to it, so the card glides back into
			// place.
			dragDrop.UpdateOutline(dragDrop.Outline);
		}

		private void ToggleConcealers(bool active)
		{
			for(int tmp_i = 0; tmp_i < Concealers.Length; tmp_i++)
			{
				Concealers[tmp_i].gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Locks every card, then counts the slots whose card has the matching question index. If
		/// all match, the finish button is shown. Otherwise the correction buttons appear and the
		/// continue button is hidden. With four cards and one pair swapped, CorrectAnswers is 2.
		/// </summary>
		public void CheckSolution()
		{
			if(showingCorrectSolution) return;

			Dictionary<int, WordAnswerGUI> dictionary = new Dictionary<int, WordAnswerGUI>();
			foreach (WordAnswerGUI answer in answerList)
			{
				dictionary.Add(answer.Outline.Index, answer);
				answer.DragDrop.disableInteraction = true;
			}
			bool correctAnswer = true;

			TotalAnswers = answerList.Count;
			CorrectAnswers = 0;
			for(int tmp_i = 0; tmp_i < dictionary.Count; tmp_i++)
			{
				if(tmp_i != dictionary[tmp_i].AnswerIndex) correctAnswer = false;
				else CorrectAnswers++;
			}

			correctText.transform.parent.gameObject.SetActive(true);
			if(correctAnswer)
			{
				correctText.gameObject.SetActive(true);
				falseText.gameObject.SetActive(false);

				correctionButtonsPanel.gameObject.SetActive(false);
				finishButton.gameObject.SetActive(true);
				success = true;
			}
			else
			{
				correctText.gameObject.SetActive(false);
				falseText.text = "INCORRECT : Vous ferez mieux la prochaine fois ! N'hésitez pas comparer vos réponses avec la correction.";
				falseText.gameObject.SetActive(true);

				correctionButtonsPanel.gameObject.SetActive(true);
				continueButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The score is the fraction of correct slots, and 0 when there were no cards (2 of 4 gives
		/// 0.5). The log result is not awaited, and the caller gets success before the quiz
		/// destroys itself.
		/// </summary>
		public void SubmitAnswer()
		{
			if(quizCanvas != null) quizCanvas.gameObject.SetActive(false);
			DocumentReader.Clear();

            float percent = 0;
            if (TotalAnswers > 0)
            {
                percent = (float)CorrectAnswers / (float)TotalAnswers;
            }
			Log.Game(GameData.id, percent).Then(json =>
			{
				
			}).Catch(err =>
			{
				
			});
			EndGame?.Invoke(success);

			Destroy(gameObject);
		}

		/// <summary>
		/// Records each card's slot, then moves the card to the slot matching its question index.
		/// outlineList can be indexed this way because slot indices follow list order.
		/// </summary>
		public void ShowSolution()
		{
			if(showingCorrectSolution) return;
			lastState.Clear();
			
			foreach(WordAnswerGUI answer in answerList)
			{
				lastState.Add(answer, answer.Outline.Index);
				answer.UpdateOutline(outlineList[answer.AnswerIndex]);
				answer.DragDrop.disableInteraction = true;
			}

			showingCorrectSolution = true;
			
			falseText.text = "Voici la correction ! Prenez le temps de la regarder de près pour comprendre toutes les différences avec vos réponses.";
			falseText.color = new Color32(0, 101, 0, 255);

		}

		/// <summary>
		/// Has effect only after ShowSolution. It returns each card to its recorded slot and
		/// restores the red incorrect message.
		/// </summary>
		public void Revert()
		{
			if(!showingCorrectSolution) return;

			foreach(WordAnswerGUI answer in answerList)
			{
				answer.UpdateOutline(outlineList[lastState[answer]]);
			}

			showingCorrectSolution = false;

			falseText.text = "INCORRECT : Vous ferez mieux la prochaine fois ! N'hésitez pas comparer vos réponses avec la correction.";
			falseText.color = new Color32(185, 0, 0, 255);
		}

		/// <summary>
		/// Clears the document reader and destroys the displayed quiz, if there is one.
		/// </summary>
		public static void Hide()
		{
			if(CurrentlyDisplayed != null)
			{
				DocumentReader.Clear();
				Destroy(CurrentlyDisplayed.gameObject);
			}
		}
	}
}
