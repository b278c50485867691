/*
 * Controls one answer label in a table mini-game. SetLabels stores the question, the cell the
 * label belongs in, and the normalized answer text. CheckSuccess compares the label's parent cell
 * with that cell and swaps the border sprite. ToggleCorrection alternates between sliding the
 * label into the correct cell and sliding it back to where it was. Each slide hides the real
 * label, animates a clone through Draggable.SwitchHomeTransform, then shows the label and destroys
 * the clone. The outline sprites are static and are loaded again in every instance's Awake.
 */
#region

#define VERBOSE

using System.Collections;
using System.Collections.Generic;
using static Veldador.Modele.Game;
using Veldador.MiniGame;
using TMPro;

using UnityEngine;
using UnityEngine.UI;

using static IXMETEC.Tools.Utilities;

using Random = UnityEngine.Random;
#endregion

[System.Serializable]
public class LabelManager : MonoBehaviour
{
    [HideInInspector] public string text;

    private CanvasGroup CanvasGroup;
    private Image BorderImage;

    private static Sprite CorrectOutline, WrongOutline;
    
    [SerializeField] private TextMeshProUGUI Text;

    /// <summary>
    /// Parents for the clone during a slide: Phantom is used when the label had left its starting
    /// container, LargerPhantom otherwise.
    /// </summary>
    [SerializeField] private Transform Phantom;
    [SerializeField] private Transform LargerPhantom;

    /// <summary>
    /// Starts as the parent at Awake and is overwritten with the current parent by
    /// UpdateCellContainer, so a revert returns there.
    /// </summary>
    private Transform InitialContainer;
    private bool WasDropped = false;

    private Color CorrectColor = new Color32(165, 253, 174, 255);
    private Color WrongColor = new Color32(255, 142, 144, 255);


    /// <summary>
    /// Vector3.negativeInfinity marks that no position has been stored yet.
    /// </summary>
    private Vector3 InitialPosition = Vector3.negativeInfinity;

    private Question Question;
    private Cell UserCell;
    private Cell CorrectCell;

    /// <summary>
    /// True while the label is shown in its correct cell by the correction.
    /// </summary>
    private bool Corrected;


    private void Awake()
    {
        BorderImage = GetComponent<Image>();
        CanvasGroup = GetComponent<CanvasGroup>();
        InitialContainer = transform.parent;


        CorrectOutline = Resources.Load<Sprite>("Images/Common/outline-green");
        WrongOutline = Resources.Load<Sprite>("Images/Common/outline-red-dashes");
    }

    /// <summary>
    /// Set the question, the text of the answer and the correct cell
    /// </summary>
    /// <param name="question">The question the label belongs to</param>
    /// <param name="answerIndex">The index of the answer shown by the label</param>
    /// <param name="correctCell">The cell the label must be dropped into</param>
    public void SetLabels(Question question, int answerIndex, Cell correctCell)
    {
        Question = question;
        CorrectCell = correctCell;

        // The answer text is normalized, then spaces and newlines are trimmed from both ends.
        Text.text = NormalizeString(question.Answers[answerIndex].Text).Trim(trimChars);
    }

    private readonly static char[] trimChars = new char[] { ' ', '\n' };


    /// <summary>
    /// The x component is 1 only when the label's parent is the correct cell, and y is 1 in both
    /// cases.
    /// </summary>
    public Vector2 CheckSuccess()
    {

        Cell dropZone = transform.parent.GetComponent<Cell>();

        if (dropZone == CorrectCell)
        {
            UserCell = dropZone;
            BorderImage.sprite = CorrectOutline;
            return Vector2.one;
        }
        else
        {
            BorderImage.sprite = WrongOutline;
            // Tiled mode makes the dashed outline repeat around the border rather than stretch.
            BorderImage.type = Image.Type.Tiled;
            return new Vector2(0, 1);
        }
    }


    /// <summary>
    /// Toggle the correction by putting the label at the correct position or at its initial position
    /// </summary>
    /// <returns>The updated state of the label</returns>
    public bool ToggleCorrection()
    {
        if (Corrected) RevertCellContainer();
        else UpdateCellContainer();

        Corrected = !Corrected;

        return Corrected;
    }


    public void UpdateCellContainer()
    {
        if (CorrectCell == null)
        {
            // Unity's overloaded == makes a destroyed Cell compare equal to null, so this also
            // catches a correct cell destroyed after SetLabels.
            Debug.LogError("Correct Cell destroyed " + transform.GetComponentInChildren<TextMeshProUGUI>().text);
            return;
        }

        InitialPosition = transform.position;
        // WasDropped must be computed before InitialContainer is overwritten, because it compares
        // the current parent with the previous container.
        WasDropped = transform.parent != InitialContainer;
        InitialContainer = transform.parent;
        SlideLabel(CorrectCell.transform);
    }

    public void RevertCellContainer()
    {

        // Slides back to the stored container and the exact stored world position.
        StartCoroutine(SlideLabel((InitialContainer as RectTransform), InitialPosition));
    }

    private void SlideLabel( Transform transformDestination){
        // Passing negativeInfinity makes the coroutine use the label's laid-out position in the
        // destination as its target.
        StartCoroutine(SlideLabel(transformDestination,Vector3.negativeInfinity));
    }

    private IEnumerator SlideLabel(Transform transformDestination, Vector3 targetPosition)
    {
        Tableau.DisableScrollRects();
        
        // The clone is made at the label's current position before the label moves, so the visible
        // motion comes from the clone while the real label waits invisibly.
        GameObject phantom = Instantiate(gameObject, transform.parent, false);
        phantom.transform.position = transform.position;

        phantom.transform.SetParent(WasDropped ? Phantom : LargerPhantom);
        transform.SetParent(transformDestination);
        Hide();

        RectTransform rt = GetComponent<RectTransform>();

        // Waiting a frame, rebuilding the layout and waiting again lets transform.position and
        // sizeDelta reflect the new container before they become the target.
        yield return null;

        LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        yield return null;

        if (targetPosition.Equals(Vector3.negativeInfinity)) targetPosition = transform.position;

        // A 0.4-second sine ease-out: at half the time (x = 0.5) the clone is about 0.71 of the
        // way there. The clone's Draggable comes from this object through Instantiate.
        phantom.GetComponent<Draggable>().SwitchHomeTransform(transformDestination, rt.sizeDelta, targetPosition, 0.4f, (float x) => Mathf.Sin(x * Mathf.PI / 2), () =>
        {
            Show();
            Destroy(phantom);
            Tableau.EnableScrollRects();
        });
    }

    private void Show()
    {
        CanvasGroup.alpha = 1;
    }
    private void Hide()
    {
        CanvasGroup.alpha = 0;
    }

    private IEnumerator ForceRebuild(RectTransform tr)
    {
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(tr);
    }
}
