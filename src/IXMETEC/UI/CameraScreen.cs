/*
 * Turns a phone UI into a see-through camera view. Show makes the background transparent and lets
 * clicks pass through both images, and Hide restores the stored colour and click blocking.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class CameraScreen : MonoBehaviour
    {
        public Image phoneCase;
        public Image phoneBackground;
        public System.Collections.Generic.List<GameObject> panelsList;
        
        private Collider safariObjCollider;
        private Color currColor;

        public void Show()
        {
            this.gameObject.SetActive(true);
            currColor = phoneBackground.color;
            phoneBackground.color = new Color(1f, 1f, 1f, 0f);
            phoneCase.raycastTarget = false;
            phoneBackground.raycastTarget = false;

        }
        public void Hide()
        {
            // Restores the colour saved by the last Show.
            phoneBackground.color = currColor;
            phoneBackground.raycastTarget = true;
            phoneCase.raycastTarget = true;
        }
    }
}
