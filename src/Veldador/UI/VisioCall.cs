/*
 * Holds the video call overlay: a video player plus a row of choice buttons cloned from an
 * inactive template. The static methods forward to the single instance and do nothing, or return
 * null, when none exists. DisplayButtons returns a promise resolved with the clicked button's
 * index, then removes all buttons. Hide stops the video, clears buttons and makes the overlay
 * invisible and non-blocking.
 */
using Veldador.Media;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Veldador.UI
{
    public class VisioCall : MonoBehaviour
    {

        [SerializeField] private VeldadorVideoPlayer Video;
        [SerializeField] private GameObject Template;

        private CanvasGroup CanvasGroup;

        /// <summary>
        /// Unlike a screen that replaces the old copy, here the first instance stays and later ones
        /// destroy themselves in Awake.
        /// </summary>
        private static VisioCall Instance;

        // PUBLIC FUNCTION

        public static bool IsActive { get { return Instance != null && Instance.CanvasGroup.alpha == 1; } }
        /// <summary>
        /// Reads the player time through Instance with no null check.
        /// </summary>
        public static float Time { get { return Instance.Video.Time; } }



        void Awake()
        {
            if(Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // Requires a CanvasGroup on the same object; visibility is driven only through its
            // alpha and raycast blocking.
            CanvasGroup = GetComponent<CanvasGroup>();

            Hide();
        }

        public static Promise Play(string url)
        {
            if (Instance == null) return null;

            return Instance.Play_Internal(url);
        }
        private Promise Play_Internal(string url)
        {
            return Video.Play(url);
        }

        public static Promise<int> DisplayButtons(string[] labels)
        {
            if (Instance == null) return null;

            return Instance.DisplayButtons_Internal(labels);
        }
        private Promise<int> DisplayButtons_Internal(string[] labels)
        {
            // Callers must handle a null promise when no instance exists.
            Promise<int> promise = new Promise<int>();

            for (int i = 0; i < labels.Length; i++)
            {
                var btn = Instantiate(Template, Template.transform.parent);
                // The clone is still inactive, like its template, until shown below.
                btn.GetComponentInChildren<TextMeshProUGUI>(true).text = labels[i];

                // A per-iteration copy, so each button resolves with its own index rather than the
                // loop's final value.
                int copyI = i;
                btn.GetComponent<Button>().onClick.AddListener(() => 
                { 
                    promise.Resolve(copyI);
                    // Clicking any button removes the whole set, so only one choice resolves the
                    // promise.
                    ClearButtons();
                });
                btn.SetActive(true);
            }

            return promise;
        }
        private void ClearButtons() 
        {
            var parent = Template.transform.parent;
            Transform child;
            for (int i = 0; i < parent.childCount; i++)
            {
                child = parent.GetChild(i);

                // Only active children are removed, which spares the inactive template; Destroy is
                // deferred to the end of the frame, so childCount stays stable during the loop.
                if (child.gameObject.activeSelf)
                    Destroy(child.gameObject);
            }
        }

        public static void Show()
        {
            if (Instance == null) return;

            Instance.CanvasGroup.alpha = 1;
            Instance.CanvasGroup.blocksRaycasts = true;
        }
        public static void Hide()
        {
            if (Instance == null) return;

            // Hiding clears any pending buttons without resolving their promise.
            Instance.Video.Clear();
            Instance.ClearButtons();

            Instance.CanvasGroup.alpha = 0;
            Instance.CanvasGroup.blocksRaycasts = false;
        }

    }
};
