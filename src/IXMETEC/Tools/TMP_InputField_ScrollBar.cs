/*
 * Hides a Scrollbar through a CanvasGroup's alpha when its handle size is exactly 1, which means
 * all content fits, and shows it otherwise. A CanvasGroup is added if none exists. When no
 * Scrollbar sits on the same object, the component removes itself on its first Update.
 */
using UnityEngine;

namespace IXMETEC.Tools
{
    public class TMP_InputField_ScrollBar : MonoBehaviour
    {
        CanvasGroup m_CanvasGroup;
        UnityEngine.UI.Scrollbar m_Scrollbar;

        void Start()
        {
            m_Scrollbar = GetComponent<UnityEngine.UI.Scrollbar>();
            m_CanvasGroup = GetComponent<CanvasGroup>();

            if (m_CanvasGroup == null)
            {
                m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        void Update()
        {
            if (m_Scrollbar == null)
            {
                Destroy(this);
                return;
            }

            // Alpha is written only when it actually changes. The comparison with 1 is exact, so a
            // size of 0.999 keeps the bar visible.
            if(m_Scrollbar.size == 1 && m_CanvasGroup.alpha != 0)
            {
                m_CanvasGroup.alpha = 0;
            }
            else if(m_Scrollbar.size != 1 && m_CanvasGroup.alpha != 1)
            {
                m_CanvasGroup.alpha = 1;
            }

        }
    }
}
