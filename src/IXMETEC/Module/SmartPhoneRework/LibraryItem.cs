/*
 * Fills one library list row with an icon, a normalized title and description, and a click action;
 * SetContent can be called again on the same row.
 */
using TMPro;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.UI;
using UEvent = UnityEngine.Events;

namespace IXMETEC.Module.SmartPhoneRework
{
    public class LibraryItem : MonoBehaviour
    {
#pragma warning disable 0649
        [SerializeField]
        private Image m_Image;

        [SerializeField]
        private TextMeshProUGUI Title;

        [SerializeField]
        private TextMeshProUGUI Description;

        [SerializeField]
        private Button m_Button;
#pragma warning restore 0649

        public void SetContent(Sprite sprite, string title, string description, UEvent.UnityAction onClick)
        {

            m_Image.sprite = sprite;
            Title.text = Utilities.NormalizeString(title);
            Description.text = Utilities.NormalizeString(description);
            // Replaces rather than adds, so a reused row never runs an earlier item's action.
            m_Button.onClick.RemoveAllListeners();
            m_Button.onClick.AddListener(onClick);
        }
    }
}
