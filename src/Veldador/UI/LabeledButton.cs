/*
 * A labelled button that shows or hides itself in one of two ways. With a CanvasGroup, Show
 * records the wanted state, switches interaction at once and re-enables this component so that
 * Update fades the alpha toward 1 or 0, then turns itself off. Without a CanvasGroup, the
 * GameObject is simply activated or deactivated. The listener methods forward to the button's
 * click event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.UI
{
    public class LabeledButton : MonoBehaviour
    {
        [SerializeField] private CanvasGroup CanvasGroup;
        [SerializeField] private Button Button;
        [SerializeField] private TextMeshProUGUI ButtonLabel;
        /// <summary>
        /// Target visibility; Awake applies the value set in the editor as the starting state.
        /// </summary>
        [SerializeField] private bool WantedShow;

        public string Label
        {
            get { return ButtonLabel.text; }
            set { ButtonLabel.text = value; }
        }

        [ContextMenu("Fill")]
        public void Fill()
        {
            // Expects the button two levels down under the first child and the label as a child
            // named "Text" of that button.
            Button           = transform.GetChild(0).GetChild(0).GetComponent<Button>();
            ButtonLabel = Button.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        }

        private void Awake()
        {
            Show(WantedShow);
        }

        public void AddListener(UnityEngine.Events.UnityAction listener)
        {
            Button.onClick.AddListener(listener);
        }

        public void RemoveListener(UnityEngine.Events.UnityAction listener)
        {
            Button.onClick.RemoveListener(listener);
        }

        public void RemoveAllListeners()
        {
            Button.onClick.RemoveAllListeners();
        }

        public void Show(bool show)
        {
            if (CanvasGroup != null)
            {
                WantedShow = show;
                // Interaction and raycast blocking change at once; only the alpha fades.
                CanvasGroup.interactable = CanvasGroup.blocksRaycasts = show;
                // Lets Update run the fade; Update disables the component again once the alpha
                // reaches its end.
                enabled = true;
            }
            else
            {
                gameObject.SetActive(show);
            }
                
        }

        private void Update()
        {
            if (CanvasGroup!= null)
            {
                // The alpha moves by Time.deltaTime per frame, so a full fade takes about one
                // second: at 60 fps each step is about 0.0167.
                if (CanvasGroup.alpha != (WantedShow ? 1: 0))
                {
                    if (WantedShow && CanvasGroup.alpha < 1)
                    {
                        CanvasGroup.alpha += Time.deltaTime;
                        if (CanvasGroup.alpha >= 1)
                        {
                            CanvasGroup.alpha = 1;
                            enabled = false;
                        }
                    }
                    else if (!WantedShow && CanvasGroup.alpha > 0)
                    {
                        CanvasGroup.alpha -= Time.deltaTime;
                        if (CanvasGroup.alpha <= 0)
                        {
                            CanvasGroup.alpha = 0;
                            enabled = false;
                        }
                    }
                    else
                    {
                        // Neither direction applies, so the fade stops here.
                        enabled = false;
                    }
                    // The fade goes on next frame until it reaches its end.
                    return;
                }
            }

            // Reached with no CanvasGroup or with the alpha already at its target, so Update stops
            // running until Show enables it again.
            enabled = false;
        }

        public void SetColor(Color color)
        {
            Button.targetGraphic.color = color;
        }
    }
}
