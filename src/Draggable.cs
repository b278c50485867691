/*
 * Lets a UI element be dragged within a layout container. At drag start, an invisible placeholder
 * of the same size takes the element's slot, and the element is reparented to Table. While
 * dragging, the placeholder's sibling index follows the pointer's x position. On drop, the element
 * goes to parentToReturnTo, which an OnDrop handler may have changed, at the placeholder's index.
 * SwitchHomeTransform separately animates the element toward a target with an easing function,
 * cancelling any earlier animation.
 */
#region
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
#endregion

public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    
    /// <summary>
    /// OnBeginDrag reparents the element here, so it must be assigned before any drag.
    /// </summary>
    [HideInInspector] public GameObject Table;
    
    public bool CanBeDragged = true;

    /// <summary>
    /// Starts as the original parent and may be replaced by a drop target during the drag; the
    /// element ends up here on drop.
    /// </summary>
    [HideInInspector] public Transform parentToReturnTo;
    /// <summary>
    /// Container the placeholder is kept in while dragging; it starts as the original parent.
    /// </summary>
    [HideInInspector] public Transform placeHolderParent;
    [HideInInspector] public GameObject placeHolder;
    /// <summary>
    /// Target whose position the homeTransform animation follows each frame.
    /// </summary>
    [HideInInspector] public Transform homeTransform;

    /// <summary>
    /// Running move animation, kept so a new SwitchHomeTransform call can stop it first.
    /// </summary>
    Coroutine coroutine;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!CanBeDragged) return;

        placeHolder = new GameObject();
        placeHolder.transform.SetParent(this.transform.parent);
        // It gets the label's size, both as its rect and as its layout size.
        RectTransform slot = placeHolder.AddComponent<RectTransform>();
        slot.sizeDelta = ((RectTransform)this.transform).rect.size;
        UnityEngine.UI.LayoutElement slotLayout = placeHolder.AddComponent<UnityEngine.UI.LayoutElement>();
        slotLayout.preferredWidth = slot.sizeDelta.x;
        slotLayout.preferredHeight = slot.sizeDelta.y;
        // Giving the placeholder the element's own sibling index keeps the layout gap exactly
        // where the element was.
        placeHolder.transform.SetSiblingIndex(this.transform.GetSiblingIndex());

        parentToReturnTo = this.transform.parent;
        placeHolderParent = parentToReturnTo;
        // Moving the element under Table takes it out of the layout, so the other children arrange
        // around the placeholder instead.
        this.transform.SetParent(Table.transform);

        // ignore raycasts from a gameobject
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!CanBeDragged) return;

        this.transform.position = eventData.position;

        if (placeHolder.transform.parent != placeHolderParent)
            placeHolder.transform.SetParent(placeHolderParent);

        // Defaults to the end, which is used when the pointer is right of every child.
        int newSiblingNumber = placeHolderParent.childCount;
        

        for (int i = 0; i < placeHolderParent.childCount; i++)
        {
            // Takes the first child whose x is right of the pointer. If the placeholder sits
            // before that child, the index is reduced by one, because moving the placeholder
            // shifts later children left. Example: placeholder at 1, first child right of the
            // pointer at 3, new index 2.
            if (this.transform.position.x < placeHolderParent.GetChild(i).position.x)
            {
                newSiblingNumber = i;

                if (placeHolder.transform.GetSiblingIndex() >= newSiblingNumber) break;

                newSiblingNumber--;
                break;
            }
        }

        placeHolder.transform.SetSiblingIndex(newSiblingNumber);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!CanBeDragged) return;

        this.transform.SetParent(parentToReturnTo);
        // The element takes the placeholder's sibling index before the placeholder is destroyed.
        this.transform.SetSiblingIndex(placeHolder.transform.GetSiblingIndex());

        // Raycasts were turned off at drag start so drop handlers under the pointer get the drop;
        // turning them back on makes the element grabbable again.
        GetComponent<CanvasGroup>().blocksRaycasts = true;

        Destroy(placeHolder);

        GUI.changed = true;
    }


    /// <summary>
    /// Move the label to its new container
    /// </summary>
    /// <param name="newTransform">Transform of the new container</param>
    /// <param name="newSize">Size of the new container</param>
    /// <param name="newPosition">Position in glob of the new container</param>
    /// <param name="moveTime">Move time</param>
    /// <param name="movementMap">The speed animation</param>
    /// <param name="onEnd">Function called at the end of the movement</param>
    public void SwitchHomeTransform(Transform newTransform, Vector2 newSize, Vector3 newPosition, float moveTime, Func<float, float> movementMap, Action onEnd = null)
    {
        homeTransform = newTransform;
        
        if (coroutine != null) StopCoroutine(coroutine);
        // Stopping the earlier coroutine keeps two animations from writing the position at once.
        coroutine = StartCoroutine(MoveCoroutine(moveTime, movementMap, newSize, onEnd, newPosition));
    }


    public void SwitchHomeTransform(Transform newTransform, Vector2 newSize, float moveTime, Func<float, float> movementMap, Action onEnd = null)
    {
        homeTransform = newTransform;
        
        if (coroutine != null) StopCoroutine(coroutine);
        coroutine = StartCoroutine(MoveCoroutine(moveTime, movementMap, newSize, onEnd));
    }

    /// <summary>
    /// Position is lerped from the start toward homeTransform, read every frame, with movementMap
    /// turning normalized time into the blend factor. A newSize of Vector2.negativeInfinity leaves
    /// the size untouched.
    /// </summary>
    IEnumerator MoveCoroutine(float moveTime, Func<float, float> movementMap, Vector2 newSize, Action onEnd = null)
    {
        float timer = 0;
        Vector3 startPos = transform.position;
        RectTransform rt = transform.transform.GetComponent<RectTransform>();
        Vector2 startSize = Vector2.zero;
        if (rt != null) startSize = rt.sizeDelta;

        while (timer <= moveTime)
        {
            this.transform.position = Vector3.Lerp(startPos, homeTransform.position, movementMap(timer / moveTime));

            // The timer advances between the position and size updates, so the size uses the next
            // frame's progress; onEnd runs after the first frame where the timer passes moveTime.
            timer += Time.deltaTime;
            if (!newSize.Equals(Vector2.negativeInfinity) && rt != null) rt.sizeDelta = Vector2.Lerp(startSize, newSize, movementMap(timer / moveTime));

            yield return null;
        }
        if (onEnd != null) onEnd();
    }
    
    /// <summary>
    /// Same as the overload above, but it aims at the fixed world position newPosition instead of
    /// following homeTransform.
    /// </summary>
    IEnumerator MoveCoroutine(float moveTime, Func<float, float> movementMap, Vector2 newSize, Action onEnd, Vector3 newPosition)
    {
        float timer = 0;
        Vector3 startPos = transform.position;
        RectTransform rt = transform.transform.GetComponent<RectTransform>();
        Vector2 startSize = Vector2.zero;
        if (rt != null) startSize = rt.sizeDelta;

        while (timer <= moveTime)
        {
            this.transform.position = Vector3.Lerp(startPos, newPosition, movementMap(timer / moveTime));

            timer += Time.deltaTime;
            if (!newSize.Equals(Vector2.negativeInfinity) && rt != null) rt.sizeDelta = Vector2.Lerp(startSize, newSize, movementMap(timer / moveTime));

            yield return null;
        }
        if (onEnd != null) onEnd();
    }

}
