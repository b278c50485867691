/*
 * Shows one progression gauge as a label, a fill slider with an optional glow slider, and a points
 * text. SetValue(JToken) reads the name, id, max points and user points of the first gauge entry
 * and fills the slider. AnimatedSetValue gathers point gains that arrive close together, then sets
 * the slider to the total before those gains.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using IXMETEC.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class ProgressionGaugeUI : MonoBehaviour
    {
        #region SerializeField
        [SerializeField] private TextMeshProUGUI m_Text = null;
        [SerializeField] private TextMeshProUGUI m_PointText = null;

        [SerializeField] private Slider m_Slider = null;
        [SerializeField] private Slider m_GlowSlider = null;
        [SerializeField] private Color glowColor;

        #endregion


        private Animator animator;

        public string gaugeID;
        public int maxPoints;
        public int UserPoints;

        //Coroutine to stop
        Coroutine IncrementCoroutine;
        bool delayer;

        int additionalValue;
        
        #region Private Methods
        public void Awake()
        {
            animator = GetComponent<Animator>();
            additionalValue = 0;
            // The glow slider is optional and starts hidden, which is why every use of it is
            // null-checked.
            if(m_GlowSlider != null) m_GlowSlider.gameObject.SetActive(false);
        }

        public void SetValue(JToken gauges)
        {
            // Reads only gauges.First; any further entries are ignored.
            m_Text.text = gauges.First.Value<string>("name");
            gaugeID = gauges.First.Value<string>("gauge_id");
            maxPoints = gauges.First.Value<int>("max_points");
            UserPoints = gauges.First.Value<int>("user_points");
            SetValue(UserPoints, maxPoints);
        }
        #endregion

        #region Public Methods

        public void SetValue(int value, int max)
        {
            if (value > max) value = max;
            if (value < 0) value = 0;
            // Float division gives the fill fraction, e.g. 30 of 120 gives 0.25; the glow slider
            // mirrors it.
            m_Slider.value = (float)value / (float)max;
            if (m_GlowSlider != null)
                m_GlowSlider.value = m_Slider.value;
        }

        /// <summary>
        /// Calls made within 0.1 s add up in additionalValue; the delayed callback then shows the
        /// value before the gain. E.g. UserPoints 40 and two calls of 5 show 30. Skipped if that
        /// would be negative. The next call starts a new gain.
        /// </summary>
        public void AnimatedSetValue(int value)
        {
            additionalValue += value;
            // delayer lets only the first call of a burst start the timer; later calls in that
            // window only add to additionalValue.
            if (!delayer)
            { 
                delayer = true;
                StartCoroutine(DelayForAdditionalValue(() => 
                {
                    if (UserPoints - additionalValue >= 0)
                        SetValue(UserPoints - additionalValue, maxPoints);
                    if (IncrementCoroutine != null)
                        StopCoroutine(IncrementCoroutine);
                    additionalValue = 0;
                    delayer = false;
                }));
            }
        }

        IEnumerator DelayForAdditionalValue(Action callback)
        {
            yield return new WaitForSeconds(0.1f);
            callback();
        }
        void StopAnim()
        {
            animator.SetBool("IsGlowing", false);
        }
        /// <summary>
        /// Steps the slider up from current one point every 0.2 s, playing JAUGE-UP and showing +1,
        /// +2 and so on. For example, additionalValue 3 from 40 sets 40, 41, 42. It then clears the
        /// gain and stops the glow one second later.
        /// </summary>
        IEnumerator IncrementAnimated(int current, int max)
        {
            for (int i = 0; i < additionalValue; i++)
            {
                SetValue(current + i, max);
                SetText(i + 1);
                SoundManager.PlaySound("JAUGE-UP", 1.0f, null);
                yield return new WaitForSeconds(.2f);
            }
            additionalValue = 0;
            yield return new WaitForSeconds(1);
            StopAnim();
        }

        void SetText(int value)
        {
            if (m_PointText.text.Split('(')[0] == null)
                return;
            // Overwrites any earlier text with a plus sign and the count.
            m_PointText.text = "+" + value;
        }
        public void DeleteText()
        {
            m_PointText.text = "";
        }
        #endregion
    }
}
