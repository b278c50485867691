/*
 * Drives one gauge row: label, slider fill and a rounded percentage of UserScore over
 * MaxUserScore. ChangeValues animates the fill upward from its current value when the object is
 * active, and sets it at once otherwise. AimedPercentage holds the pending target, with -1 meaning
 * none; if the object is disabled mid-animation, OnDisable jumps straight to that target.
 * Deactivate dims the label and hides the arrow.
 */
using Veldador.Modele;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.Screens 
{ 
    public class UIGauge : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI Label;
        [SerializeField] private Slider Slider;
        [SerializeField] private TextMeshProUGUI Percentage;
        [SerializeField] private GameObject Arrow;

        [SerializeField] private float AnimationSpeed = .5f;
        /// <summary>
        /// -1 marks "no animation pending"; valid targets are ratios from 0 up.
        /// </summary>
        private float AimedPercentage = -1f;



        //===================
        // PUBLIC FUNCTIONS

        void Awake()
        {
            // Starting at 0 makes the first ChangeValues animate up from empty.
            Slider.value = 0;
            Label.text = Percentage.text = "";
        }

        /// <summary>A gauge that no game scores into has nothing to fill: 0.</summary>
        static float Ratio(Jauge jauge) => jauge.MaxUserScore > 0 ? jauge.UserScore / jauge.MaxUserScore : 0f;

        public void SetValues(Jauge jauge)
        {
            float percentage = Ratio(jauge);

            Label.text = jauge.Name;
            Slider.value = percentage;
            // Example: a ratio of 0.756 shows "76%".
            Percentage.text = Mathf.RoundToInt(percentage * 100).ToString() + "%";
        }
        private void SetValues(float percentage)
        {
            Slider.value = percentage;
            Percentage.text = Mathf.RoundToInt(percentage * 100).ToString() + "%";
        }
        public void ChangeValues(Jauge jauge)
        {
            Label.text = jauge.Name;

            // Coroutines cannot start on an inactive object, so an inactive gauge gets its value
            // directly.
            if (gameObject.activeInHierarchy)
            {
                AimedPercentage = Ratio(jauge);
                StartCoroutine(Animation());
            }
            else
            {
                AimedPercentage = -1f;
                SetValues(Ratio(jauge));
            }
        }

        IEnumerator Animation()
        {
            float from = Slider.value;

            // The loop only runs while the current value is below the target, and the last step is
            // clamped onto it. Example: with AnimationSpeed 0.5, filling from 0 to 0.75 takes
            // about 1.5 seconds.
            while (from < AimedPercentage)
            {
                yield return 0;
                from += Time.deltaTime * AnimationSpeed;

                if (from > AimedPercentage)
                    from = AimedPercentage;

                SetValues(from);
            }

            AimedPercentage = -1f;
        }

        public void Deactivate()
        {
            Color color = Label.color;
            // Only the label alpha changes, to 0.35; the slider and percentage keep their look.
            color.a = .35f;
            Label.color = color;

            Arrow.SetActive(false);
        }

        private void OnDisable()
        {
            // A disable that interrupts the animation leaves the slider at the final value instead
            // of partway.
            if (AimedPercentage == -1f) return;

            SetValues(AimedPercentage);
            AimedPercentage = -1f;
        }
    }
};
