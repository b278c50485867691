/*
 * A full-screen mini-game built from one game's data as a table of cells. Display destroys any
 * previous instance, creates a new one from a prefab loaded from Resources, and stores the data
 * and the end callback before Start runs. Start builds header and question cells, plus shuffled
 * draggable labels for drag-and-drop games. It keeps the view invisible for two frames while the
 * layout settles, then scrolls to the top. Update resizes the columns every frame. The first press
 * of Validate sums each cell's or label's (earned, counted) pair into CorrectNTotalAnswers and
 * shows the correction. The next press runs End, which logs the ratio, calls the callback and
 * destroys the table.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using TMPro;
using Newtonsoft.Json.Linq;

using IXMETEC.Module;
using IXMETEC.Tools;

using Veldador.Player;
using Veldador.UI;

namespace Veldador.MiniGame
{
	public class Tableau : MonoBehaviour
	{
		//Header
		[Header("Head")]
		[SerializeField] private TextMeshProUGUI Title;
		[SerializeField] private TextMeshProUGUI Instructions;
		[SerializeField] private DocumentButton DocumentButton;
		private IXMETEC.Module.DocumentReader Document;

		//Tableau
		[Header("Tableau")]
		[SerializeField] private UnityEngine.UI.Extensions.TableLayoutGroup MainTable;
		[SerializeField] private UnityEngine.UI.Extensions.TableLayoutGroup ColumnHeadTable;
		[SerializeField] private TableauBackground TableauBackground;

		//Labels
		[Header("Labels")]
		[SerializeField] private GameObject Labels;
		private	List<LabelManager> LabelManagers = new List<LabelManager>();

		//Templates
		[Header("Templates")]
		[SerializeField] private GameObject CornerCell;
		[SerializeField] private Cell CheckboxCell;
		[SerializeField] private Cell InputCell;
		[SerializeField] private Cell TextCell;
		[SerializeField] private Cell DropdownCell;
		[SerializeField] private Cell ImageCell;
		[SerializeField] private Cell DropZoneCell;

		private Cell[] Cells;

		//Correction
		[Header("Correction")]
		[SerializeField] private GameObject CorrectionPanel;
		[SerializeField] private UnityEngine.UI.Image CorrectionBackground;
		[SerializeField] private TextMeshProUGUI Correction;
		[SerializeField] private TextMeshProUGUI CorrectionTitle;
		private Vector2 CorrectNTotalAnswers = Vector2.zero;
		
		//Buttons
		[Header("Buttons")]
		[SerializeField] private Button ValidateButton;
		[SerializeField] private Button ToggleCorrectionButton;
		private TextMeshProUGUI ToggleCorrectionText;

		private static Tableau Prefab;
		private static Tableau Instance;

		/// <summary>
		/// False whenever no table exists.
		/// </summary>
		public static bool IsValidated{get{return Instance != null && Instance.Validated;}}
		private bool Validated;
		/// <summary>
		/// Also true when nothing was counted, since 0 equals 0.
		/// </summary>
		private bool Success{get{return CorrectNTotalAnswers.x == CorrectNTotalAnswers.y;}}

		private Veldador.Modele.Game GameData;
		private System.Action<bool> EndGame;

		private int ColumnSize;
		
		private static void Init()
		{
			if(Prefab != null){return;}
			Prefab = Resources.Load<GameObject>("Prefabs/MiniGames/Tableau/Tableau").GetComponent<Tableau>();
		}

		/// <summary>
		/// Awake runs inside Instantiate, before GameData and EndGame are assigned here, so only
		/// Start and later code may read them.
		/// </summary>
		public static void Display(Veldador.Modele.Game gameData, Action<bool> endGame)
		{
			if(Instance != null){Destroy(Instance.gameObject);}
			Init();
			Instance = Instantiate<Tableau>(Prefab);
			Instance.name = "Tableau " + gameData.Name;
			Instance.GameData = gameData;
			Instance.EndGame = endGame;
		}
		
		private void Awake()
		{
			Init();

			ValidateButton.onClick.AddListener(Validate);
			ToggleCorrectionButton.onClick.AddListener(ToggleCorrection);
			// The button starts hidden, so its text is looked for among inactive children too.
			ToggleCorrectionText = ToggleCorrectionButton.GetComponentInChildren<TextMeshProUGUI>(true);

			CorrectionPanel.SetActive(false);

			// Sound focus is held while this table is alive; player input focus is given back once
			// it is destroyed, since a destroyed Unity object compares equal to null.
			lb_Bird.TakeFocusOnSounds(() => this != null);
			VeldadorPlayer.Instance.TakeFocusOnInput(() => this == null);
			IXMETEC.UI.Phone.Instance.Hide();
		}

		/// <summary>
		/// The canvas is faded to zero and Update is turned off so that nothing is sized or seen
		/// before the first frame has given the layout real rects. A second frame lets the size
		/// changes apply before scrolling.
		/// </summary>
		private IEnumerator Start()
		{
			SetContent();
			CanvasGroup cg = this.gameObject.AddComponent<CanvasGroup>();
			cg.alpha = 0;
			enabled = false;
			yield return 0;
			InitSizes();
			yield return 0;
			MainTable.transform.parent.GetComponent<ScrollRect>().ScrollToTop();
			enabled = true;
			cg.alpha = 1;
			Destroy(cg);
		}

		private void SetContent()
		{
			Title.text = Utilities.NormalizeString(GameData.Title);
			Instructions.text = Utilities.NormalizeString(GameData.Instruction);
			FillCells();
			if(GameData.gameType.Slug == "drag_drop")
			{
				FillLabels();
			}
			Document = IXMETEC.Module.DocumentReader.DisplayMultiple(GameData.Medias, this.DocumentButton);
		}
		
		private void FillCells()
		{
			Cells = new Cell[GameData.Lines * GameData.Columns];
			
			if(GameData.ColumnHead && GameData.LineHead)
			{
				CornerCell.SetActive(true);
			}

			if(GameData.ColumnHead)
			{
				for(int i = 0; i < GameData.SortedColumns.Length; i++)
				{
					// Each column header is created twice: once in the main table so the column
					// widths line up, and once in the separate column head table.
					InstantiateCell(GameData.SortedColumns[i]).SetCell(GameData.SortedColumns[i]);
					InstantiateCell(GameData.SortedColumns[i], true).SetCell(GameData.SortedColumns[i]);
				}
			}
			
			Cell cell = null;
			for(int i = 0; i < GameData.Lines; i++)
			{
				//LineHead
				if(GameData.LineHead)
				{
					// The line header comes before the line's questions, so the main table has
					// Columns plus one columns when LineHead is set.
					InstantiateCell(GameData.SortedLines[i]).SetCell(GameData.SortedLines[i]);
				}

				//Line Questions
				for(int j = 0; j < GameData.Columns; j++)
				{
					cell = InstantiateCell(GameData.Matrix[i][j]);
					Cells[i*GameData.Columns + j] = cell;
					cell.SetCell(GameData.Matrix[i][j]);

					if(i == GameData.Lines - 1)
					{
						cell.SetAsLastOfColumn();
					}
				}
				
				//End of line
				if(cell != null)
				{
					cell.SetAsLastOfLine();
				}
			}
			
		}//FillCells

		private Cell InstantiateCell(Veldador.Modele.Game.Header header, bool column = false)
		{
			Cell cell = null;
			if(string.IsNullOrWhiteSpace(header.Image))
			{
				cell = TextCell;
			}
			else
			{
				cell = ImageCell;
			}
			
			Cell instance = Instantiate<Cell>(cell, (column ? ColumnHeadTable : MainTable).transform);
			instance.gameObject.SetActive(true);
			return instance;
		}
		
		/// <summary>
		/// The game type comes before the question type: drag_drop always gives drop zones and
		/// quiz_table always gives checkboxes. Otherwise the question's own slug picks the
		/// template.
		/// </summary>
		private Cell InstantiateCell(Veldador.Modele.Game.Question question)
		{
			Cell cell = null;
			if(GameData.gameType.Slug == "drag_drop")
			{ cell = DropZoneCell; }
			else if(GameData.gameType.Slug == "quiz_table")
			{
				cell = CheckboxCell;
			}
			else
			{
				switch(question.questionType.Slug)
				{
					case "cell_qcm":
						cell = CheckboxCell;
						break;


					case "cell_fill":
						cell = InputCell;
						break;
						
					case "cell_text":
						cell = TextCell;
						break;

					case "cell_dropdown":
						cell = DropdownCell;
						break;

					case "cell_image":
						cell = ImageCell;
						break;
				}
			}
			
			Cell instance = Instantiate<Cell>(cell, MainTable.transform);
				instance.gameObject.SetActive(true);
			return instance;
		}
		
		/// <summary>
		/// Makes one label per answer with text, cloned from the first child of Labels. Each label
		/// is bound to its question's cell through the same row-major index as FillCells.
		/// </summary>
		private void FillLabels()
		{
			Transform Template = Labels.transform.GetChild(0);
			for(int i = 0; i < GameData.Questions.Length; i++)
			{
				if(GameData.Questions[i].Answers is null){continue;}

				for(int j = 0; j < GameData.Questions[i].Answers.Length; j++)
				{
					if(GameData.Questions[i].Answers[j] is null || string.IsNullOrWhiteSpace(GameData.Questions[i].Answers[j].Text)){continue;}

					Transform instance = Instantiate<Transform>(Template, Labels.transform);
					instance.gameObject.SetActive(true);
					instance.GetComponent<Draggable>().Table = this.gameObject;
		
					LabelManager manager = instance.GetComponent<LabelManager>();
					manager.SetLabels(GameData.Questions[i], j, Cells[GameData.Questions[i].Line * GameData.Columns + GameData.Questions[i].Column]);
					LabelManagers.Add(manager);
				}
			}
			
			// The list is shuffled, and the siblings are reordered to match, so the labels appear
			// in random order.
			Utilities.Shuffle(ref LabelManagers);
			for(int i = 0; i < LabelManagers.Count; i++)
			{
				LabelManagers[i].transform.SetAsLastSibling();
			}
		}//FillLabels
		
		
		private void Update()
		{
			UpdateWholeTableSize();
			InitSizes();

			if(GUI.changed)
			{
				GUI.changed = false;
				LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
			}
		}



		/// <summary>
		/// Splits the main table's width evenly over every column, the line head included,
		/// truncated to an int: a width of 900 with 3 columns and a line head gives 225.
		/// </summary>
		private void UpdateWholeTableSize()
		{
			ColumnSize = (int)((MainTable.transform as RectTransform).rect.width / (GameData.Columns + (GameData.LineHead?1:0)));
			TableauBackground.SetSizes(ColumnSize, GameData.Columns, GameData.LineHead, GameData.ColumnHead);
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
		}
		
		/// <summary>
		/// Both width arrays are newly allocated on each call, so every entry starts at zero before
		/// being set to ColumnSize.
		/// </summary>
		private void InitSizes()
		{
			ColumnHeadTable.ColumnWidths = new float[GameData.Columns];
			MainTable.ColumnWidths = new float[GameData.Columns + (GameData.LineHead?1:0)];
			bool isRebuildNeeded = false;
			for(int i = 0; i < MainTable.ColumnWidths.Length; i++)
			{
				if(MainTable.ColumnWidths[i] != ColumnSize)
				{
					MainTable.ColumnWidths[i] = ColumnSize;
					isRebuildNeeded = true;
				}
				if(i < ColumnHeadTable.ColumnWidths.Length && ColumnHeadTable.ColumnWidths[i] != ColumnSize)
				{
					ColumnHeadTable.ColumnWidths[i] = ColumnSize;
				}
			}
			if(isRebuildNeeded)
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(MainTable.transform as RectTransform);
			}

			// Pour que la table prenne toute la hauteur du scrollrect
			float ratio = (MainTable.transform.parent as RectTransform).rect.height / (MainTable.transform as RectTransform).rect.height;
			if(ratio > 1)
			{
				TableauBackground.SetColumnHeadRatio(ratio);
				for(int j = 0; j < GameData.Lines; j++)
				{
					Cells[j*GameData.Columns].SetRatioHeight(ratio);
				}
			}
		}//InitSizes
		
		
		
		
		
		//Validation
		private void Validate()
		{
			// For drag-and-drop, the button that toggles the correction is shown only when some
			// points were missed.
			Validated = true;
			if(GameData.gameType.Slug == "drag_drop")
			{
				ValidateDragDrop();
				if(!Success)
				{
					ToggleCorrectionButton.gameObject.SetActive(true);
				}
			}
			else
			{ ValidateCells(); }
			
			// After the first validation the same button ends the game instead of grading again.
			ValidateButton.onClick.RemoveAllListeners();
			ValidateButton.onClick.AddListener(End);

			SetCorrection();
		}

		/// <summary>
		/// The panel appears only when there is correction text, but the colours follow Success
		/// either way.
		/// </summary>
		private void SetCorrection()
		{
			if(string.IsNullOrWhiteSpace(GameData.Correction))
			{
				CorrectionPanel.SetActive(false);
			}
			else
			{
				CorrectionPanel.SetActive(true);
				Correction.text = Utilities.NormalizeString(GameData.Correction);
			}
			CorrectionBackground.color = (Success)?ColorReferences.LightGreen:ColorReferences.LightRed;
			CorrectionTitle.color = Correction.color = (Success)?ColorReferences.DarkGreen:ColorReferences.DarkRed;
		}
		
		/// <summary>
		/// Labels dropped into the table and labels left in the label area are both locked and
		/// scored.
		/// </summary>
		private void ValidateDragDrop()
		{
			Draggable[] drags = MainTable.GetComponentsInChildren<Draggable>();
			foreach(Draggable drag in drags)
			{
				drag.CanBeDragged = false;
				CorrectNTotalAnswers += drag.GetComponent<LabelManager>().CheckSuccess();
			}
			drags = Labels.GetComponentsInChildren<Draggable>();
			foreach(Draggable drag in drags)
			{
				drag.CanBeDragged = false;
				CorrectNTotalAnswers += drag.GetComponent<LabelManager>().CheckSuccess();
			}
		}//ValidateDragDrop

		private void ValidateCells()
		{
			for(int i = 0; i < Cells.Length; i++)
			{
				CorrectNTotalAnswers += Cells[i].Correction();
			}
		}//ValidateCells

		/// <summary>
		/// Every label switches between the player's answers and the correction. The button text
		/// follows the result of the last label.
		/// </summary>
		private void ToggleCorrection()
		{
			for(int i = 0; i < LabelManagers.Count; i++)
			{
				if(LabelManagers[i].ToggleCorrection())
				{
					ToggleCorrectionText.text = "Voir mes réponses";
				}
				else
				{
					ToggleCorrectionText.text = "Voir la correction";
				}
			}
		}



		/// <summary>
		/// The ratio stays 0 when nothing was counted, so the callback then receives false. The log
		/// call's result and errors are ignored.
		/// </summary>
		private void End()
		{
			IXMETEC.Module.DocumentReader.Clear();

			float ratio = 0f;
			if(CorrectNTotalAnswers.y > 0)
			{
				ratio = CorrectNTotalAnswers.x / CorrectNTotalAnswers.y;
			}
			
			
			Modele.Log.Game(GameData.id, ratio)
				.Then((ParsedJson json) => {})
				.Catch((System.Exception err) => {});
			
			
			if(EndGame is not null)
			{
				EndGame(ratio == 1f);
			}
			Destroy(this.gameObject);
		}
		
		//Scroll rects state
		public static void EnableScrollRects()
		{
			if(Instance == null){return;}
			Instance.MainTable.transform.parent.GetComponent<ScrollRect>().enabled = true;
			Instance.ValidateButton.enabled = true;
			Instance.ToggleCorrectionButton.enabled = true;
		}
		
		/// <summary>
		/// Stops any scroll momentum, then turns off the scroll rect and both buttons' components.
		/// Nothing happens when no table exists.
		/// </summary>
		public static void DisableScrollRects()
		{
			if(Instance == null){return;}
			ScrollRect scr = Instance.MainTable.transform.parent.GetComponent<ScrollRect>();
			scr.StopMovement();
			scr.enabled = false;
			Instance.ValidateButton.enabled = false;
			Instance.ToggleCorrectionButton.enabled = false;
		}
		
		public static void Hide()
		{
			if(Instance != null)
			{
				IXMETEC.Module.DocumentReader.Clear();
				Destroy(Instance.gameObject);
			}
		}
	}//	Tableau

}//	Veldador.MiniGame
