/*
 * Swaps this image between the normal and hover colors as the pointer enters and leaves it, and
 * shows the room name in a label while the pointer is over it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace IXMETEC.UI {
public class ButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private Image        image;
    private TextMeshProUGUI   text;
    [SerializeField] private string      roomName;
    
    /* Color */
    public Color normalColor, hoverColor;
    
    
    private void Awake()
    {
        image = GetComponent<Image>();
        // The label is taken as the last child of this object's parent, so the hover label must be
        // the parent's final child and sibling buttons using this component share it.
        text = transform.parent.GetChild(transform.parent.childCount-1).GetComponent<TextMeshProUGUI>();
        text.gameObject.SetActive(false);
        image.color = normalColor;
    }

    public void OnPointerEnter(PointerEventData p)
    {
        text.text = roomName;
        image.color = hoverColor;
        text.gameObject.SetActive(true);
    }
    public void OnPointerExit(PointerEventData p)
    {
        text.text = "";
        image.color = normalColor;
        text.gameObject.SetActive(false);
    }
}
}
