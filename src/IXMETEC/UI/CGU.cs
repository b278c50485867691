/*
 * Shows a terms document as a scrolling column of page images with accept and quit buttons.
 * Display loads the prefab once through Init, instantiates it, and writes the close callback, URL,
 * id and title onto the new component. Start runs only after Display has returned, so PreparePDF
 * sees those values. PreparePDF downloads the PDF, then SetContent fetches every page and renders
 * each into a texture on a RawImage, cloning the first row for later pages. SetImages then sizes
 * each row to its texture's aspect ratio. Accepting runs the callback and destroys the parent
 * object, while quitting closes the application.
 */
using System;
using System.Collections;
using TMPro;
using Paroxe.PdfRenderer;
using Paroxe.PdfRenderer.WebGL;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace IXMETEC.UI
{
    public class CGU : MonoBehaviour
    {
        #region Static Fields

        /// <summary>
        /// Last instance created by Display; each call overwrites it and nothing here clears it.
        /// </summary>
        private static CGU CurrentlyDisplayed;
        /// <summary>
        /// Prefab cache filled by Init on first use and shared by every panel created afterwards.
        /// </summary>
        private static GameObject Prefab;
        public const string CGU_ID = "CGU_Veldador_SOLLADEX";

        #endregion

        #region Serialize Fields

        /// <summary>
        /// Content transform under the scroll view's viewport, whose first child is the page
        /// template that SetContent fills and clones.
        /// </summary>
        private Transform ImageList;
        public Button acceptBtn;
        public Button quitBtn;

        #endregion

        #region Private Fields

        /// <summary>
        /// Written by Display after Instantiate; only Start reads the title and URL.
        /// </summary>
        private string PdfUrl;
        private string PdfTitle;
        private string PdfID;
        private CanvasScaler m_CanvasScaler;
        private CanvasGroup m_CanvasGroup;
        private Transform ScrollView;
        private TextMeshProUGUI HeaderTitle;

        /// <summary>
        /// Invoked by AcceptTerms before the panel is destroyed; left null if Display was given
        /// null.
        /// </summary>
        private Action OnClose;

        #endregion

        #region Static methods

        public static void Init()
        {
            if (Prefab == null)
            {
                Prefab = Resources.Load<GameObject>("Prefabs/Modules/CGU");
            }
        }

        public static CGU Display(string id, string url, string title, Action onClose)
        {
            Init();

            // GetComponentInChildren lets the component sit below the prefab root. Any Awake on
            // the clone runs inside Instantiate, before the fields below are set, which is why
            // reading them waits until Start.
            CurrentlyDisplayed = Instantiate(Prefab).GetComponentInChildren<CGU>();
            CurrentlyDisplayed.OnClose = onClose;
            CurrentlyDisplayed.PdfUrl = url;
            CurrentlyDisplayed.PdfID = id;

            // A null title becomes empty, so the header text is never set to null.
            CurrentlyDisplayed.PdfTitle = title ?? "";

            return CurrentlyDisplayed;
        }

        #endregion

        #region Unity Methods

        private void Awake()
        {
            // Paths are relative to this object and must match the prefab hierarchy; Find returns
            // null for a missing node, and the next line then fails.
            ScrollView = transform.Find("View/Container/container/Scroll View");
            ImageList = ScrollView.Find("Viewport/Content");
            HeaderTitle = transform.Find("Header/Title").GetComponent<TextMeshProUGUI>();
            // The CanvasGroup and CanvasScaler are taken from the parent, the same object
            // AcceptTerms destroys as the panel root.
            m_CanvasGroup = transform.parent.GetComponent<CanvasGroup>();
            m_CanvasScaler = transform.parent.GetComponent<CanvasScaler>();
            acceptBtn.onClick.AddListener(AcceptTerms);
            quitBtn.onClick.AddListener(QuitGame);
        }

        private void Start()
        {
            // Runs from Start rather than Awake because Display sets PdfTitle and PdfUrl after
            // Instantiate returns.
            StartCoroutine(PreparePDF(PdfTitle, PdfUrl));
        }

        #endregion

        #region Misc

        /// <summary>
        /// With the default index 0, SetContent takes child 0 of ImageList's parent as the holder
        /// instead of using ImageList directly.
        /// </summary>
        private IEnumerator PreparePDF(string title, string url, int index = 0)
        {
            HeaderTitle.text = title;
            var documentPromise = PDFDocument.LoadDocumentFromUrlAsync(url);
            // Polls the promise once per frame until it finishes. On failure nothing is rendered
            // and the panel keeps its template content.
            while (!documentPromise.HasFinished)
            {
                yield return null;
            }

            if (documentPromise.HasSucceeded)
            {
                var document = documentPromise.Result;
                // Yielding the nested enumerator makes this coroutine wait until SetContent and
                // its SetImages step have both finished.
                yield return SetContent(document, index);
            }
        }

        /// <summary>
        /// Index -1 fills ImageList itself; any other value picks that child of ImageList's parent
        /// as the holder and uses the holder's first child as the template.
        /// </summary>
        private IEnumerator SetContent(PDFDocument document, int index = -1)
        {
            GameObject child0 = ImageList.GetChild(0).gameObject;
            // Slots stay null for pages whose load fails, so the rendering loop can skip them.
            PDFPage[] pages = new PDFPage[document.GetPageCount()];
            Transform ImageHolder = ImageList;
            if (index != -1)
            {
                ImageHolder = ImageList.parent.GetChild(index);
                child0 = ImageHolder.GetChild(0).gameObject;
            }


            // Pages are requested one at a time, and each is awaited frame by frame before the
            // next is asked for.
            for (int i = 0; i < document.GetPageCount(); i++)
            {
                var pagePromise = document.GetPageAsync(i);
                while (!pagePromise.HasFinished)
                {
                    yield return null;
                }
                
                if (pagePromise.HasSucceeded)
                {
                    pages[i] = pagePromise.Result;
                }
            }

            // Page 0 reuses the template's own RawImage. Each later page gets a clone under the
            // holder, created even when that page failed, in which case the row keeps whatever
            // texture the clone copied.
            for (int i = 0; i < document.GetPageCount(); i++)
            {
                RawImage pageImage;
                if (i > 0)
                {
                    pageImage = Instantiate(child0, ImageHolder, false).GetComponent<RawImage>();
                }
                else
                {
                    pageImage = child0.GetComponent<RawImage>();
                }

                if (pages[i] != null)
                {
                    // The returned size, truncated to whole pixels, sets the width and height of
                    // the rendered texture.
                    var size = pages[i].GetPageSize(2);
                    var tex = new PDFRenderer().RenderPageToTexture(pages[i], (int)size.x, (int)size.y);
                    pageImage.texture = tex;
                }
            }

            // Sizing runs in a separate coroutine once every texture has been assigned.
            yield return SetImages(index);
        }

        private IEnumerator SetImages(int index)
        {
            // pour remettre a 0 le rect transform
            yield return 0;

            // Walks every child of ImageList's parent, not only the holder just filled. Each
            // RawImage row gets the holder's width times its texture's height-to-width ratio.
            // Example: a holder 800 wide and a texture 1190 by 1684 give a ratio near 1.415 and a
            // row height near 1132.
            for (int j = 0; j < ImageList.parent.childCount; j++)
            {
                Transform ImageHolder = ImageList.parent.transform.GetChild(j);
                RectTransform parentRectT = ImageHolder.GetComponent<RectTransform>();
                foreach (Transform child in ImageHolder)
                {
                    RawImage image = child.GetComponent<RawImage>();
                    if (image)
                    {
                        RectTransform pageRect = child.GetComponent<RectTransform>();

                        float ratio = (float)image.mainTexture.height / image.mainTexture.width;

                        // A width delta of 0 leaves the row as wide as its anchors allow; only the
                        // height follows the ratio.
                        pageRect.sizeDelta = new Vector2(0, (parentRectT.rect.width * ratio));
                    }
                }
            }

            // A holder with index above 0 ends up hidden, while index 0 is shown.
            Transform indexHolder = ImageList.parent.transform.GetChild(index);
            if (index > 0)
            {
                indexHolder.gameObject.SetActive(false);
            }
            else
            {
                indexHolder.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Accept the terms
        /// </summary>
        public void AcceptTerms()
        {
            // The callback runs before Destroy, and Unity applies Destroy at the end of the frame,
            // so the callback can still read the panel.
            if (OnClose != null)
            {
                OnClose.Invoke();
            }

            // Destroys the parent, which removes the whole panel canvas and not only this
            // component's object.
            Destroy(transform.parent.gameObject);
        }

        /// <summary>
        /// Close the game if the user don't accept
        /// </summary>
        public void QuitGame()
        {
            // In the Unity editor Application.Quit has no effect, so the panel stays open there.
            Application.Quit();
        }

        #endregion
    }
}
