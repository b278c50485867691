#define VERBOSE

#region

using System;
using System.Collections.Generic;

using static Veldador.Modele.Game;

using TMPro;

using IXMETEC;
using IXMETEC.MiniGame;
using IXMETEC.Tools;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.Video;

#endregion

/// <summary>
/// One answer cell of the table game. Its check and solution behaviour is chosen by CellType.
/// </summary>
public class TableAnswerManager : MonoBehaviour
{
    #region Cell index

    /// <summary>
    /// indexes of a cell inside the container and the TableGame class.
    /// </summary>
    [Serializable]
    public struct cell_indexes
    {
        /// <summary>
        /// Row and column of the cell in the table.
        /// </summary>
        [SerializeField]
        public int row_index, col_index;

       
        public override string ToString()
        {
            return "Cell Index : ( " + row_index + " , " + col_index + " )";
        }
    }

    #endregion

    [SerializeField]
    Toggle Toggle;

    public string CellType { get; private set; }


    //Toggle
    private static Sprite CorrectSprite;

    //Other
    private static Sprite WrongSprite;


    //Toggle
    private static Sprite CheckBox_CheckedSprite_Correct;

    //Other
    private static Sprite CheckBox_CheckedSprite_Wrong;

    //Drop Down
    int dropdown_correct_answer;

    // Cell containing the drop_down interface
    public Button[] dropdown_items;

    [SerializeField]
    public List<String> inputfield_correct_answers;

    System.Action ToCallOnCheck;
    System.Action ToCallOnUncheck;

    static Color CorrectColor = new Color32(165, 253, 174, 255);
    static Color WrongColor = new Color32(255, 142, 144, 255);
    bool showingCorrectSolution = false;

    public cell_indexes indexes;

    /// <summary>
    /// Functions to check the answer of a cell and to show its solution, mapped by cell type.
    /// </summary>


    Dictionary<string, System.Action> CheckAnswerFunctions;

    Dictionary<string, System.Func<bool>> ShowSolutionFunctions;

    List<TableAnswerManager> Siblings = null;

    [SerializeField]
    Image BorderImage;

    [SerializeField]
    Image BackgroundImage;

    /// <summary>
    /// Load every sprite once for all
    /// </summary>
    private static void Init()
    {
        // CorrectSprite doubles as the loaded flag, so the four sprites load once for all
        // instances.
        if (CorrectSprite != null) return;

        CorrectSprite = Resources.Load<Sprite>("Images/MiniGames/Tableau/carre_blanc_fond_vert");
        WrongSprite = Resources.Load<Sprite>("Images/MiniGames/Tableau/carre_blanc_fond_rouge");

        CheckBox_CheckedSprite_Correct = Resources.Load<Sprite>("Images/MiniGames/ABCQuizz/checkMark");
        CheckBox_CheckedSprite_Wrong = Resources.Load<Sprite>("Images/MiniGames/ABCQuizz/checkMark_red");
    }

    private void Awake()
    {

        MapFunctions();
        Init();
    }

    /// <summary>
    /// Map the functions to check and show solution depending on the cell type
    /// </summary>
    private void MapFunctions()
    {

        // Only dropdown cells react to checkAnswer.
        CheckAnswerFunctions = new Dictionary<string, Action>(){
            {"cell_dropdown", CheckAnswerDropDown}
        };

        // "cell_fill" maps to CheckAnswerInputField, which both grades the field and reveals the
        // expected answer.
        ShowSolutionFunctions = new Dictionary<string, Func<bool>>(){
            {"cell_qcm", ShowSolutionCheckBox},
            {"cell_dropdown", ShowSolutionDropDown},
            {"cell_fill", CheckAnswerInputField}
        };
    }


    /// <summary>
    /// Update UI according to the data from the question set in parameter
    /// </summary>
    /// <param name="Cell"></param>
    public void SetCell(Question question, string gameType)
    {

    }

#region Check Answer methods

/// <summary>
/// Check TableAnswerManager is correct with the functions mapped to its cell type
/// </summary>
public void checkAnswer()
{
    // Cell types without a mapping do nothing.
    if (CheckAnswerFunctions.ContainsKey(CellType))
        CheckAnswerFunctions[CellType]();
}

/// <summary>
/// Toggle the drop down background, closing the other drop downs first when opening
/// </summary>
private void CheckAnswerDropDown()
{
    // Others are closed only when this one opens, so at most one dropdown background is shown
    // among siblings.
    if (!BackgroundImage.enabled) DeactivateSiblings();

    BackgroundImage.enabled = !BackgroundImage.enabled;
}

/// <summary>
/// Deactivate every dropdown interface except one we just unrolled
/// </summary>
private void DeactivateSiblings()
{
    InitSiblings();

    for (int i = 0; i < Siblings.Count; i++)
    {
        Siblings[i].BackgroundImage.enabled = false;
    }
}

/// <summary>
/// Retrieve every TableAnswerManager in the grid which are not this current TableAnswerManager
/// </summary>
private void InitSiblings()
{
    // Siblings are cached on first use, so later changes to the hierarchy are not seen.
    if (Siblings != null) return;
    else Siblings = new List<TableAnswerManager>();

    int siblingCount = transform.parent.childCount;

    for (int i = 0; i < siblingCount; i++)
    {
        // Skips itself by index. Children without a TableAnswerManager are ignored.
        if (i == transform.GetSiblingIndex()) continue;

        TableAnswerManager sibling = transform.parent.GetChild(i).GetComponent<TableAnswerManager>();
        if (sibling != null) Siblings.Add(sibling);
    }
}

/// <summary>
/// Check correct for an inputfield with the correct answer stocked in the TableAnswerManager class
/// </summary>
private bool CheckAnswerInputField()
{
    TMP_InputField field = GetComponentInChildren<TMP_InputField>();
    string fieldText = field.text;
    
    // This permits to show wrong letters like "e" in the word "Harpe" from an answer "Harpe"
    field.textComponent.color = CorrectColor;

    // A blank or whitespace-only entry counts as wrong and shows "..." with the first expected
    // answer.
    if (!String.IsNullOrWhiteSpace(fieldText))
    {

        bool correctAnswer = false;

        foreach (string expectedAnswer in inputfield_correct_answers)
        {
            // Any listed answer is accepted, compared without case after normalization.
            if (String.Equals(Utilities.NormalizeStringForComparison(expectedAnswer, false), Utilities.NormalizeStringForComparison(fieldText, false), StringComparison.OrdinalIgnoreCase))
            {
                correctAnswer = true;
                break;
            }
        }

        if (!correctAnswer && inputfield_correct_answers != null && inputfield_correct_answers.Count > 0)
        {
            // The wrong entry stays, in red, followed by the first expected answer. For example,
            // "Harp" against "Harpe" shows "Harp (Harpe)".
            field.text = "<color=#FF8E90>" + field.text + "</color>" + " (" + inputfield_correct_answers[0] + ")";
        }

        // The field is locked after grading, whatever the result.
        field.interactable = false;

        return correctAnswer;
    }

    if (inputfield_correct_answers != null && inputfield_correct_answers.Count > 0)
    {
        field.text = "<color=#FF8E90>" + "..." + "</color>" + " (" + inputfield_correct_answers[0] + ")";
    }

    field.interactable = false;

    return false;
}

/// <summary>
/// Calls one type of function for every prefab instanciated according to the cell type
/// </summary>
/// <returns>Whether the solution was accurate or not (used to give new ones to our user)</returns>
public bool ShowSolution()
{
    // Cell types without a solution function count as correct.
    return ShowSolutionFunctions.ContainsKey(CellType) ? ShowSolutionFunctions[CellType]() : true;
}

/// <summary>
/// Show the solution if the toggle was not checked
/// </summary>
/// <returns></returns>
private bool ShowSolutionCheckBox()
{

    Toggle.interactable = false;
    // Returns true when the state matches: checked with the correct tag, or unchecked without it.
    if (Toggle.isOn)
    {
        if (Toggle.tag == MiniGameManager.CorrectTag)
        {
            Toggle.graphic.GetComponent<Image>().color = MiniGameManager.Green;
            Toggle.transform.Find("Background").GetComponent<Image>().color = MiniGameManager.Green;
        }
        else
        {
            Toggle.graphic.GetComponent<Image>().color = MiniGameManager.Red;
            Toggle.transform.Find("Background").GetComponent<Image>().color = MiniGameManager.Red;
        }
        return (Toggle.tag == MiniGameManager.CorrectTag);
    }
    else
    {
        if (Toggle.tag == MiniGameManager.CorrectTag)
        {
            // An unchecked correct box gets its background tinted to reveal it and counts as
            // wrong.
            Toggle.transform.Find("Background").GetComponent<Image>().color = CorrectColor;
            return false;
        }
        return true;
    }
}

/// <summary>
/// Show the solution depending on the watched answer of the dropdown
/// </summary>
/// <returns></returns>
private bool ShowSolutionDropDown()
{
    this.GetComponent<Button>().interactable = false;

    // Items are expected from sibling index 2 on. Sibling index 4 is compared against answer 2.
    if (this.transform.GetSiblingIndex() - 2 == dropdown_correct_answer)
    {
        BorderImage.color = CorrectColor;

        // An enabled background means the item was chosen. The result is true for a chosen correct
        // item or an unchosen wrong one.
        if (BackgroundImage.enabled)
        {
            BackgroundImage.color = new Color(CorrectColor.r, CorrectColor.g, CorrectColor.b, BackgroundImage.color.a);
            return true;
        }

        return false;
    }
    else
    {
        if (BackgroundImage.enabled)
        {
            BackgroundImage.color = new Color(WrongColor.r, WrongColor.g, WrongColor.b, BackgroundImage.color.a);
            return false;
        }
        return true;
    }
}

#endregion

    /// <summary>
    /// Runs ToCallOnCheck or ToCallOnUncheck according to this object's Toggle, when assigned.
    /// </summary>
    public void isCheck()
    {
        if (this.GetComponent<Toggle>().isOn)
            ToCallOnCheck?.Invoke();
        else
            ToCallOnUncheck?.Invoke();
    }
}
