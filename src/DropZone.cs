#region

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


using static IXMETEC.Tools.Utilities;

#endregion

/// <summary>
/// Cell area that accepts a dragged label. It only changes where the label returns;
/// Draggable.OnEndDrag does the reparenting.
/// </summary>
public class DropZone : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    // WARNING : The following attributes MUST NOT be used without initialization
    // This can only work if the DropZone belongs to a Cell which belongs to a Column which belongs to a Row
    [SerializeField] private LayoutElement LayoutElement;
    [SerializeField] private LayoutElement ParentLayout;

    private ContentSizeFitter ContentSizeFitter;
    private float InitialHeight;

    private void Awake(){
        
    }

    void Update()
    {
    }

    void UpdateSize()
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void OnDrop(PointerEventData eventData)
    {
        // pointerDrag is the object being dragged. Objects without a Draggable are ignored.
        Draggable d = eventData.pointerDrag.GetComponent<Draggable>();

        if (d != null)
        {
            d.parentToReturnTo = this.transform;
        }
    }

}
