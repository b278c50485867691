/*
 * Colors a download button with one of two color sets and writes a French label built from the
 * selected media array. Callers attach click actions through AddListener.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Veldador.Modele;

namespace Veldador
{
    public class LibraryDownloadButton : MonoBehaviour
    {
        [SerializeField] private Button Button;
        [SerializeField] private Image Background;
        [SerializeField] private TextMeshProUGUI Label;
        [SerializeField] private StateColors ActiveColors;
        [SerializeField] private StateColors InactiveColors;
        
        [System.Serializable]
        public struct StateColors 
        {
            public Color Background;
        }
        
        /// <summary>
        /// Both labels read medias.Length, so the array must not be null. With 3 items the active
        /// label reads "Télécharger 3 fiche(s)".
        /// </summary>
        public void Activate(bool isActive, VeldadorMedia[] medias)
        {
            var colors = isActive ? ActiveColors : InactiveColors;
            Background.color = colors.Background;
            Label.text = isActive ? $"Télécharger {medias.Length} fiche(s)" : $"Aucune fiche à télécharger sélectionnée ( {medias.Length} )";
        }

        public void AddListener(UnityAction listener) { Button.onClick.AddListener(listener); }
    }
}
