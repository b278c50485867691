/*
 * Wraps a button so other code can attach click actions without reaching the Button itself.
 * Listeners are only ever added here.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Veldador.Modele;

namespace Veldador
{
    public class LibraryItemDownloadButton : MonoBehaviour
    {
        [SerializeField] private Button Button;
        [SerializeField] private Image Background;
        [SerializeField] private TextMeshProUGUI Label;
        
        public void AddListener(UnityAction listener) { Button.onClick.AddListener(listener); }
    }
}
