/*
 * A table cell that shows either a header (text or image) or a question (checkbox, text input,
 * text, dropdown, image or drop zone), depending on the type set in the inspector, and later
 * grades what the player entered. The owning table calls SetCell to fill it, may resize it through
 * the LayoutElement found in Awake, and calls Correction once on validation. Correction returns a
 * score pair in which x is the points earned and y the points counted: (1,1) correct, (0,1) wrong,
 * (0,0) not counted. The feedback sprites are static, so every cell shares them once the first
 * SetCell has loaded them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;
using IXMETEC.Tools;

using Veldador.Player;
using static Veldador.Modele.Game;
using Veldador.UI;
using UnityEngine.Events;

namespace Veldador.MiniGame
{
	public class Cell : MonoBehaviour
	{
		/// <summary>
		/// Gives (Column, Line) of the bound question, or (-1,-1) for header cells, which never set
		/// Question.
		/// </summary>
		public Vector2Int CellCoordinates{get{
				if (Question != null)
				{return new Vector2Int(Question.Column, Question.Line);}
				return new Vector2Int(-1,-1);}}
		private Transform m_Cell;
		private Question Question;
		public enum CellType{Checkbox, Input, Text, Dropdown, Image, LabelDropZone}
		[SerializeField] private Cell.CellType type;
		public Cell.CellType Type{ get{ return type; } }

		//Cell type components
		[SerializeField] private Toggle Toggle;
		[SerializeField] private UnityEngine.UI.Image ToggleMark;
		[SerializeField] private UnityEngine.UI.Image ToggleBox;
		[SerializeField] private TMP_InputField Input;
		[SerializeField] private TextMeshProUGUI Text;
		[SerializeField] private TMP_Dropdown Dropdown;
		[SerializeField] private UnityEngine.UI.Image DropdownImage;
		[SerializeField] private UnityEngine.UI.Image Picture;
		[SerializeField] private DropZone DropZone;
		
		//Correction
		private Vector2 VectorPoints_Correct = Vector2.one;
		private Vector2 VectorPoints_Empty = Vector2.zero;
		private Vector2 VectorPoints_Wrong = new Vector2(0, 1);
		[SerializeField] private GameObject BottomBorder;
		[SerializeField] private GameObject RightBorder;
		private UnityEngine.UI.LayoutElement LayoutElement;

		private static Sprite CorrectMark;
		private static Sprite CorrectBorder;
		private static Sprite WrongMark;
		private static Sprite WrongBorder;
		private static Sprite CorrectOutline;
		private static Sprite WrongOutline;
		/// <summary>
		/// Loads the shared feedback sprites on first use; the guard checks only CorrectMark.
		/// </summary>
		private static void Prefabs()
		{
			if(CorrectMark != null){return;}
			CorrectMark = Resources.Load<Sprite>("Images/Common/CheckBox/Square/check-box-square-handle-green");
			CorrectBorder = Resources.Load<Sprite>("Images/Common/CheckBox/Square/check-box-square-border-green");
			WrongMark = Resources.Load<Sprite>("Images/Common/CheckBox/check-box-red-cross");
			WrongBorder = Resources.Load<Sprite>("Images/Common/CheckBox/Square/check-box-square-border-red");
			CorrectOutline = Resources.Load<Sprite>("Images/Common/outline-green");
			WrongOutline = Resources.Load<Sprite>("Images/Common/outline-red-dashes");
		}
		private void Awake()
		{
			LayoutElement = GetComponent<LayoutElement>();
		}
		
		public void SetCell(Question question)
		{
			Prefabs();
			Question = question;
			Fill(question);
		}

		public void SetCell(Header header)
		{
			Prefabs();
			Fill(header);
		}

		/// <summary>
		/// Only ever grows the cell: with a rect height of 40 and size 60, preferredHeight becomes
		/// 60 and the result is true; with size 30 nothing changes and the result is false.
		/// </summary>
		public bool SetHeight(float size)
		{
			if((transform as RectTransform).rect.height < size)
			{
				LayoutElement.preferredHeight = size;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Scales the preferred height if one is set, otherwise starts from the current rect
		/// height: with no preferred height, a rect height of 50 and ratio 1.2, it becomes 60.
		/// </summary>
		public void SetRatioHeight(float ratio)
		{
			if(LayoutElement.preferredHeight > 0)
			{
				LayoutElement.preferredHeight *= ratio;
				return;
			}
			LayoutElement.preferredHeight = (LayoutElement.transform as RectTransform).rect.height * ratio;
		}

		private void Fill(Header header)
		{
			switch (type)
			{
				case Cell.CellType.Text:
					Text.text = Utilities.NormalizeString(header.Content);
					break;
				case Cell.CellType.Image:
					Utilities.LoadImageFromMedia(header.Image, Picture);
					break;
			}
		}

		private void Fill(Question question)
		{
			switch (type)
			{
				case Cell.CellType.Text:
					Text.text = Utilities.NormalizeString(question.Text);
					break;
				// Options are the answer texts in shuffled order, so the correct answer is not
				// always shown first.
				case Cell.CellType.Dropdown:
					List<string> choices = new List<string>();
					for(int i = 0; i < question.Answers.Length; i++)
					{
						choices.Add(question.Answers[i].Text);
					}
					Utilities.Shuffle(ref choices);
					Dropdown.ClearOptions();
					Dropdown.AddOptions(choices);
					break;
				case Cell.CellType.Image:
					Utilities.LoadImageFromMedia(question.MediaID, Picture);
					break;
			}
		}
		
		public void SetAsLastOfColumn()
		{
			BottomBorder.SetActive(false);
		}
		
		public void SetAsLastOfLine()
		{
			RightBorder.SetActive(false);
		}

		public Vector2 Correction()
		{
			switch(type)
			{
				case (CellType.Checkbox):
					return CorrectionQCM();
				case (CellType.Dropdown):
					return CorrectionDropDown();
				case (CellType.Input):
					return CorrectionFill();
				// Text, Image and LabelDropZone cells give (0,0), so they add nothing to the
				// earned or counted totals.
				default:
					return VectorPoints_Empty;
			}
		}
		
		/// <summary>
		/// Only the first answer decides. Checked and correct gives a green mark and border and
		/// (1,1). Checked and wrong gives a red cross and border and (0,1). Unchecked but correct
		/// gives a green border to reveal the missed box and (0,1). Unchecked and wrong gives
		/// (0,0).
		/// </summary>
		private Vector2 CorrectionQCM()
		{
			Toggle.interactable = false;
			if(Toggle.isOn)
			{
				if(Question.Answers[0].IsCorrect)
				{
					Toggle.graphic.GetComponent<UnityEngine.UI.Image>().sprite = CorrectMark;
					Toggle.graphic.transform.parent.GetComponent<UnityEngine.UI.Image>().sprite = CorrectBorder;
				}
				else
				{
					Toggle.graphic.GetComponent<UnityEngine.UI.Image>().sprite = WrongMark;
					Toggle.graphic.transform.parent.GetComponent<UnityEngine.UI.Image>().sprite = WrongBorder;
				}
				
				return (Question.Answers[0].IsCorrect)
					? VectorPoints_Correct
					: VectorPoints_Wrong;
			}
			else
			{
				if(Question.Answers[0].IsCorrect)
				{
					Toggle.graphic.transform.parent.GetComponent<UnityEngine.UI.Image>().sprite = CorrectBorder;
					return VectorPoints_Wrong;
				}
				else
				{ return VectorPoints_Empty; }
			}
		}
		
		/// <summary>
		/// Compares the shown caption with each answer text in order and stops at the first match.
		/// A correct match gets a green outline and (1,1). A wrong match gets a tiled red dashed
		/// outline, a dark red caption and the correct answer appended in green, then (0,1).
		/// </summary>
		private Vector2 CorrectionDropDown()
		{
			Dropdown.interactable = false;
			string correctAnswer = null;
			for(int i = 0; i < Question.Answers.Length; i++)
			{
				if(Question.Answers[i].IsCorrect)
				{
					correctAnswer = Question.Answers[i].Text;
				}
				if(Dropdown.captionText.text == Question.Answers[i].Text)
				{
					DropdownImage.sprite = (Question.Answers[i].IsCorrect)
						? CorrectOutline
						: WrongOutline;
					if(!Question.Answers[i].IsCorrect)
					{
						DropdownImage.type = UnityEngine.UI.Image.Type.Tiled;
						Dropdown.captionText.color = ColorReferences.DarkRed;
						// The correct answer may come after the matched one, so the rest of the
						// list is scanned. A later correct answer overwrites an earlier one.
						if(string.IsNullOrWhiteSpace(correctAnswer))
						{
							for(int j = i + 1; j < Question.Answers.Length; j++)
							{
								if(Question.Answers[j].IsCorrect)
								{
									correctAnswer = Question.Answers[j].Text;
								}
							}
						}
						Dropdown.captionText.text += " <color=#94DA98FF>(" + correctAnswer + ")</color>";
						return VectorPoints_Wrong;
					}
					else
					{
						return VectorPoints_Correct;
					}
				}
			}
			// Reached when the caption matches no answer text. It is scored as wrong without any
			// answer being shown.
			DropdownImage.type = UnityEngine.UI.Image.Type.Tiled;
			DropdownImage.sprite = WrongOutline;
			return VectorPoints_Wrong;
		}
		
		/// <summary>
		/// A non-blank entry is correct if, after normalization, it equals any answer while
		/// ignoring case under the current culture; the text is then wrapped in green.
		/// </summary>
		private Vector2 CorrectionFill()
		{
			Input.interactable = false;
			if(!string.IsNullOrWhiteSpace(Input.text))
			{
				for(int i = 0; i < Question.Answers.Length; i++)
				{
					if(string.Equals(Utilities.NormalizeStringForComparison(Question.Answers[i].Text, false), Utilities.NormalizeStringForComparison(Input.text, false), System.StringComparison.CurrentCultureIgnoreCase))
					{
						Input.text = "<color=#94DA98FF>" + Input.text + "</color>";
						return VectorPoints_Correct;
					}
				}
			}
			// A blank or unmatched entry is shown in red, with "..." when blank, followed by the
			// first answer's text in green.
			Input.text = "<color=#FF8E90>" + (string.IsNullOrWhiteSpace(Input.text)?"...":Input.text) + "</color> <color=#94DA98FF>(" + Question.Answers[0]?.Text + ")</color>";
			return VectorPoints_Wrong;
		}
		
	}//	Cell
}
