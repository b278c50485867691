/*
 * Drives one expandable weather-style entry in the UI: a title with an icon, a collapsible
 * description zone and an action button. Callers fill it through SetTitle, SetIcon and
 * SetDescription, then open or close the description with Show, Hide or Toggle. Opening reports
 * the instance through the optional m_OnOpen callback.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using Veldador.Modele;
using Veldador.Tools;
using TMPro;
using IXMETEC.Audio;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class MeteoMES : MonoBehaviour
    {
        #region SerializeField

        [SerializeField] private TextMeshProUGUI m_Title = null;

        [SerializeField] private Image m_TitleIcon = null;
        /// <summary>
        /// Indexed by the Icon enum's integer value, so the array needs at least three sprites, in
        /// Storm, Cloud, Sun order.
        /// </summary>
        [SerializeField] private Sprite[] m_Icons = null;
        [SerializeField] private Sprite notPlayedIcon = null ;
        [SerializeField] private Button m_TitleZone = null;
        
        [SerializeField] private GameObject m_DescriptionZone = null;
        [SerializeField] private TextMeshProUGUI m_Descritpion = null;

        [SerializeField] private Button m_Button = null;
        #endregion

        private RectTransform m_Layout;

        private System.Action<MeteoMES> m_OnOpen;

        #region Private Methods

        /// <summary>
        /// Rebuilds m_Layout now and again one frame later, so sizes that depend on text set this
        /// frame can settle.
        /// </summary>
        IEnumerator ForceRebuild()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
            yield return 0;
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
        }
        #endregion


        #region Public Methods

        public void SetTitle(string title)
        {
            m_Title.text = title;
        }

        public void SetIcon(Icon icon)
        {
            m_TitleIcon.sprite = m_Icons[(int)icon];
        }

        public void SetIcon(float value)
        {
            SetIcon((Icon)IconFloat(value));
        }
        /// <summary>
        /// Maps a score to an icon: below 50 gives Storm, 50 up to below 100 gives Cloud, and 100
        /// or more gives Sun. For example, 75 gives Cloud and 100 gives Sun.
        /// </summary>
        int IconFloat(float value)
        {
            if (value < 50) return (int)Icon.Storm;
            else if (value < 100) return (int)Icon.Cloud;
            return (int)Icon.Sun;
        }

        public void SetDescription(string description)
        {
            m_Descritpion.text = description;
        }

        public void AddButtonListener(System.Action button)
        {
            // Wraps the action in a new lambda, so listeners add up across calls and a given
            // action cannot later be removed by passing it again.
            m_Button.onClick.AddListener(() => button());
        }

        public void Show()
        {
            m_DescriptionZone.SetActive(true);
            if (m_OnOpen != null)
                m_OnOpen(this);
        }
        public void Hide()
        {
            // Checked for null so that Hide does nothing once the description object is gone.
            if (m_DescriptionZone != null) m_DescriptionZone.SetActive(false);
        }

        public void Toggle()
        {
            m_DescriptionZone.SetActive(!m_DescriptionZone.activeSelf);
            // Reads the state after the flip, so m_OnOpen fires only on opening, never on closing.
            if (m_DescriptionZone.activeSelf && m_OnOpen != null)
                m_OnOpen(this);
        }

        public enum Icon { Storm, Cloud, Sun }

        #endregion
    }
}
