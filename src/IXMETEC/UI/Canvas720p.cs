/*
 * Keeps one lazily created canvas, loaded from Resources and kept across scene loads. UI prefabs
 * are placed under one of its children, chosen by a sort order clamped to 0 through 6. The
 * canvas's own Image acts as a raycast blocker, switched by BlockBackground and FreeBackground.
 * SoftDestroy hides current toasts and subtitles without touching the canvas.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public static class Canvas720p
    {
        private static Transform Canvas;
        private static Image blockingImage;

        public static Transform Get()
        {
            // Unity's overloaded null check also catches a canvas removed by Destroy, so the next
            // Get rebuilds it.
            if (Canvas == null)
            {
                Init();
            }

            return Canvas;
        }

        private static void Init()
        {
            Canvas = Object.Instantiate(Resources.Load<GameObject>("UI/ElementaryItems/Canvas720p")).transform;
            Canvas.name = "Canvas720p";

            blockingImage = Canvas.GetComponent<Image>();
            Object.DontDestroyOnLoad(Canvas);
        }

        public static GameObject Instantiate(GameObject prefab, int sortOrder)
        {
            // Clamping sends -3 to child 0 and 9 to child 6. The canvas needs at least seven
            // children, and Get must have run first because this method reads Canvas without
            // initializing it.
            if (sortOrder > 6)
            {
                sortOrder = 6;
            }
            else if (sortOrder < 0)
            {
                sortOrder = 0;
            }
            return Object.Instantiate(prefab, Canvas.GetChild(sortOrder), false);
        }

        public static void BlockBackground()
        {
            if (blockingImage != null)
            {
                blockingImage.raycastTarget = true;
            }
        }

        public static void FreeBackground()
        {
            if (blockingImage != null)
            {
                blockingImage.raycastTarget = false;
            }
        }

        public static void Destroy()
        {
            if (Canvas != null)
            {
                Object.Destroy(Canvas.gameObject);
            }
        }

        public static void SoftDestroy()
        {
            Toaster.Proposal reactionModal = Toaster.Proposal.GetCurrentlyDisplayed();
            Toaster.RoundMessage roundMessage = Toaster.RoundMessage.GetCurrentlyDisplayed();
            reactionModal?.Hide();
            Veldador.UI.Subtitle.Hide();
            roundMessage?.Hide();
        }
    }

}
