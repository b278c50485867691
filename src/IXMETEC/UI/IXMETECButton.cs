/*
 * Caches the Button on this object and the first TextMeshProUGUI found on it or its children when
 * it wakes, and logs a warning if no text component is found.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace IXMETEC.UI
{
    [RequireComponent(typeof(Button))]    
    public class IXMETECButton : MonoBehaviour
    {
        [SerializeField] Button currentButton;
        [SerializeField] TextMeshProUGUI textContent;

        private void Awake()
        {
            currentButton = GetComponent<Button>();
            // Replaces any value assigned in the Inspector; the search checks this object first,
            // then its active children.
            textContent = GetComponentInChildren<TextMeshProUGUI>();

            if (!textContent) 
            {
                Debug.LogWarning("No text content, this button will have no sound unless his onclick doesn't deletes/disable him");
            }
        }


        private void IXMETECButtonClick() 
        {
        }

    }
}
