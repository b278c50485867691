/*
 * Displays the countdown that Timer sends each frame: an optional fill image shows the remaining
 * fraction, and the text shows either whole seconds followed by a double-quote mark or HH:MM:SS.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class TimerUI : MonoBehaviour, ITimerUI
    {
        public enum Style { OnlySeconds, HourMinuteSecond }

        [SerializeField] TextMeshProUGUI m_Seconds;
        [SerializeField] Image m_Fill;
        [SerializeField] Style m_Style;
        [SerializeField] bool AllowToHide = true;

        public void ShowUI()
        {
            gameObject.SetActive(true);
        }

        public void HideUI()
        {
            // When AllowToHide is false, the timer display stays visible after the run ends.
            if (AllowToHide)
                gameObject.SetActive(false);
        }

        public void SetSeconds(float seconds, float total)
        {
            if (m_Fill != null)
            {
                // For example, 45 seconds left of 60 fills 0.75 of the image.
                m_Fill.fillAmount = seconds / total;
            }

            switch (m_Style)
            {
                case Style.OnlySeconds:
                    m_Seconds.text = ((int)seconds).ToString() + "\"";
                    break;

                case Style.HourMinuteSecond:
                    // Whole units are taken off in turn: 3725 seconds gives 1 hour, leaving 125,
                    // then 2 minutes, leaving 5, shown as 01:02:05. The casts drop fractions, so
                    // 59.9 shows as 59.
                    int hours = (int)seconds / 3600;
                    m_Seconds.text = hours.ToString("D2") + ":";
                    seconds -= hours * 3600;

                    int minutes = (int)seconds / 60;
                    m_Seconds.text += minutes.ToString("D2") + ":";
                    seconds -= minutes * 60;

                    m_Seconds.text += ((int)seconds).ToString("D2");
                    break;
            }
        }
    }
}
