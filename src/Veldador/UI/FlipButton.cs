/*
 * Wraps a UI Button whose image swaps between two sprites on every click, and lets other code add
 * or remove its own handlers on that same click event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.UI
{
    public class FlipButton : MonoBehaviour
    {
        [SerializeField] private Button Button;
        [SerializeField] private Sprite FlipTexture;
        [SerializeField] private Sprite FlapTexture;

        /// <summary>
        /// Starts true, so the first click switches the image to FlapTexture.
        /// </summary>
        private bool Flip = true;

        private void Awake()
        {
            // Registered first, so the sprite swap runs on every click alongside any handler added
            // later.
            Button.onClick.AddListener(Toggle);
        }

        public void Toggle()
        {
            Flip = !Flip;
            (Button.targetGraphic as Image).sprite = Flip ? FlipTexture : FlapTexture;
        }

        public void AddListener(UnityEngine.Events.UnityAction listener)
        {
            Button.onClick.AddListener(listener);
        }

        public void RemoveListener(UnityEngine.Events.UnityAction listener)
        {
            Button.onClick.RemoveListener(listener);
        }
    }
}
