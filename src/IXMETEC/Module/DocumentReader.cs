/*
 * Shows a single PDF from a URL, or a set of PDF and image media, as page images in a scroll view
 * inside a prefab instance whose parent CanvasGroup fades it in and out. The static Display
 * methods instantiate the prefab, fill the new component's fields and keep it in
 * CurrentlyDisplayed. Start then runs PrepareDocuments, which gives each media with an id an
 * index, a switch button and a content container. Coroutines render PDF pages or fetch an image
 * into that container, then SetImages sizes the pictures and shows only the first document. Close
 * runs the OnClose callback or destroys the instance.
 */
using IXMETEC.Tools;
using Veldador;
using Veldador.Modele;
using static Veldador.Modele.Game;
using Veldador.Player;
using Paroxe.PdfRenderer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace IXMETEC.Module
{
    public class DocumentReader : MonoBehaviour
    {
        /// <summary>
        /// The reader most recently created by a Display method; Clear destroys only this one.
        /// </summary>
        private static DocumentReader CurrentlyDisplayed;

        /// <summary>
        /// Loaded once from Resources by Init and reused by every Display call.
        /// </summary>
        private static GameObject Prefab;

        /// <summary>
        /// Container of the first document; containers for further documents are clones placed
        /// beside it under the same parent, so the parent's child order matches the document
        /// indexes.
        /// </summary>
        private Transform ImageList;

        private string PdfUrl;
        private string PdfTitle;
        private string PdfID;
        /// <summary>
        /// Ids of the listed documents in index order; a media without id never gets an entry here
        /// nor in LogSent.
        /// </summary>
        private List<string> PdfIDs;

        /// <summary>
        /// List containing if a log has been sent on the correspondent image of PdfIDs
        /// </summary>
        private List<bool> LogSent;

        /// <summary>
        /// Set only by DisplayMultiple and null in single-URL mode, which DownloadPdf and
        /// Show_Coroutine use to tell the two modes apart.
        /// </summary>
        private VeldadorMedia[] Medias;

        /// <summary>
        /// When true, Show is called as soon as a document's content has been set by a loading
        /// coroutine.
        /// </summary>
        private bool ShowOnStart;
        private CanvasScaler m_CanvasScaler;

        private CanvasGroup m_CanvasGroup;

        /// <summary>
        /// Only a fully opaque reader counts as shown, so Escape is ignored while a fade is in
        /// progress.
        /// </summary>
        private bool IsShown
        {
            get
            {
                return m_CanvasGroup == null ? false : m_CanvasGroup.alpha == 1;
            }
        }

        private Transform ScrollView;
        private ScrollRect ScrollRect;
        private RectTransform ScrollViewRect;

        private TextMeshProUGUI HeaderTitle;

        private Transform DocumentButtonsHolder;
        private Transform DefaultButtonSwitch;

        private Button CloseButton;
        private Button ZoomPlusButton;
        private Button ZoomMinusButton;
        [SerializeField]
        private Button DownloadButton;

        private List<PDFDocument> PDFs;
        private List<Sprite> Images;

        private Action<DocumentReader> OnClose;
        private Color selectedColor = Color.white;
        /// <summary>
        /// Label colour of documents not currently shown; selectedColor marks the active one.
        /// </summary>
        private Color unSelectedColor = new Color32(0xFD, 0x9C, 0xD6, 0xFF);

        public static void Init()
        {
            if (Prefab == null)
            {
                Prefab = Resources.Load<GameObject>("Prefabs/Modules/DocumentReader");
            }
        }

        /// <param name="button">Button used to show the document -> will be hidden if the url is empty. /!\ Warning: not working with veldador media but with string url for specific purpose</param>
        public static DocumentReader Display(string id, string url, Button button)
        {
            // Without a button nothing is created. With a URL the reader is built hidden and its
            // close action only hides it, so the button can reopen it; a blank URL hides the
            // button and returns null.
            if (button == null)
            {
                return null;
            }
            if (!string.IsNullOrWhiteSpace(url))
            {
                var doc = Display(id, url, "", false, onClose: (d) => d.Hide());
                button.onClick.AddListener(() => doc.Show());
                button.gameObject.SetActive(true);
                return doc;
            }
            else
            {
                button.gameObject.SetActive(false);
                return null;
            }
        }

        /// <summary>
        /// Only stores the inputs, since loading waits for Start, which runs after this returns;
        /// the id is logged right away and a null title becomes empty.
        /// </summary>
        public static DocumentReader Display(string id, string url, string title, bool showOnStart, Action<DocumentReader> onClose = null)
        {
            Init();

            CurrentlyDisplayed = Instantiate(Prefab).GetComponentInChildren<DocumentReader>();
            CurrentlyDisplayed.ShowOnStart = showOnStart;

            CurrentlyDisplayed.OnClose = onClose;

            CurrentlyDisplayed.Medias = null;

            CurrentlyDisplayed.PdfUrl = url;
            CurrentlyDisplayed.PdfID = id;
            CurrentlyDisplayed.PdfTitle = title == null ? "" : title;

            Log.Send(Log.LogTypeEnum.Pdf, id);
            return CurrentlyDisplayed;
        }

        /// <summary>
        /// Open a doccument reader with multiple media
        /// </summary>
        /// <param name="showOnStart">Should open the document at the end of the init?</param>
        /// <param name="onClose">Action to perform on close</param>
        public static DocumentReader DisplayMultiple(VeldadorMedia[] medias, bool showOnStart, Action<DocumentReader> onClose)
        {
            Init();

            CurrentlyDisplayed = Instantiate(Prefab).GetComponentInChildren<DocumentReader>();
            CurrentlyDisplayed.ShowOnStart = showOnStart;

            CurrentlyDisplayed.Medias = medias;

            CurrentlyDisplayed.OnClose = onClose;

            CurrentlyDisplayed.PdfUrl = null;
            CurrentlyDisplayed.PdfID = null;
            CurrentlyDisplayed.PdfTitle = null;

            CurrentlyDisplayed.PDFs = new List<PDFDocument>();
            CurrentlyDisplayed.Images = new List<Sprite>();

            // Every media id is logged once here. Later views go through the LogSent flags
            // instead. A media without id is not shown, and would be logged under the user's id.
            for (int i = 0; i < medias.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(medias[i].id))
                    Log.Send(Log.LogTypeEnum.Pdf, medias[i].id);
            }
            return CurrentlyDisplayed;
        }

        public static DocumentReader DisplayMultiple(MediasLinked[] medias, DocumentButton button)
        {
            // Only the first entry is checked: an empty array, or a first entry that is null or
            // has a null id, hides the button and creates no reader. Otherwise the linked media
            // are unwrapped in order and the reader is built hidden, closing by hiding, and the
            // button gets the document count and Show.
            if (button == null)
            {
                return null;
            }
            if (medias.Length == 0 || medias[0] == null || medias[0].id == null)
            {
                button.Hide();
                return null;
            }
            VeldadorMedia[] data = new VeldadorMedia[medias.Length];
            for (int i = 0; i < medias.Length; i++)
            {
                data[i] = medias[i].Media;
            }

            var reader = DisplayMultiple(data, false, (d) => d.Hide());
            button.SetDocument(data.Length, reader.Show);
            CurrentlyDisplayed = reader;
            return reader;
        }

        public static DocumentReader DisplayMultiple(VeldadorMedia[] medias, Button button)
        {
            // The button is activated whatever the array holds; its click fades the reader in, and
            // the reader's close action only hides it.
            if (button == null)
            {
                return null;
            }

            var doc = DisplayMultiple(medias, false, (d) => d.Hide());
            button.onClick.AddListener(() => doc.Show());
            button.gameObject.SetActive(true);
            CurrentlyDisplayed = doc;
            return doc;
        }

        public static void Clear()
        {
            // Destroys the root of the latest reader only; readers created earlier are left in
            // place.
            if (CurrentlyDisplayed != null)
            {
                Destroy(CurrentlyDisplayed.transform.root.gameObject);
            }
        }

        #region Init
        private void Awake()
        {
            // Parts are looked up by fixed child paths, so the prefab hierarchy must keep these
            // names or the GetComponent calls below throw.
            ScrollView = transform.Find("View/Container/container/Scroll View");
            ImageList = ScrollView.Find("Viewport/Content");
            HeaderTitle = transform.Find("Header/Title").GetComponent<TextMeshProUGUI>();
            DocumentButtonsHolder = transform.Find("View/Container/Document Switch");
            // The first switch button is the template cloned for every further document.
            DefaultButtonSwitch = DocumentButtonsHolder.GetChild(0);
            ScrollViewRect = ScrollView.GetComponent<RectTransform>();
            ScrollRect = ScrollView.GetComponent<ScrollRect>();
            // The CanvasGroup and CanvasScaler sit on the parent, so fading and zoom limits act on
            // the whole canvas.
            m_CanvasGroup = transform.parent.GetComponent<CanvasGroup>();
            m_CanvasScaler = transform.parent.GetComponent<CanvasScaler>();

            // Both lists grow together in PrepareDocuments and share indexes.
            PdfIDs = new List<string>();
            LogSent = new List<bool>();

            // Awake runs inside Instantiate, before Display sets ShowOnStart, so the reader starts
            // transparent here; ShowOnStart takes effect later through the Show calls in the
            // loading coroutines.
            if (!ShowOnStart)
            {
                m_CanvasGroup.alpha = 0;
            }

            CloseButton = transform.Find("Header/RightContainer/Close").GetComponent<Button>();
            CloseButton.onClick.AddListener(Close);

            // DownloadButton is serialized, so it comes from the prefab rather than from a path
            // lookup.
            DownloadButton.onClick.AddListener(DownloadPdf);

        }

        private void Start()
        {
            // Start runs after the Display method that created this object has set its fields, so
            // loading happens here rather than in Awake.
            PrepareDocuments();
        }

        private void Update()
        {
            Shortcuts();
        }

        private void Shortcuts()
        {
            if (!IsShown)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
            }
        }

        private IEnumerator PreparePDF(string title, string url, int index = 0)
        {

            // The header is set before loading, so the title shows while the download is pending;
            // a later document of a set names it only once switched to.
            if (index == 0) HeaderTitle.text = title;
            // The load is polled once per frame; a failed load ends the coroutine with nothing
            // rendered and nothing logged, while success hands the document to SetContent at the
            // same index.
            var documentPromise = PDFDocument.LoadDocumentFromUrlAsync(url);

            while (!documentPromise.HasFinished)
            {
                yield return null;
            }
            if (documentPromise.HasSucceeded)
            {
                var document = documentPromise.Result;
                yield return SetContent(document, index);
            }
        }

        private void PrepareDocuments()
        {
            // Do not show the button to change document if only one document
            DocumentButtonsHolder.gameObject.SetActive(Medias != null && Medias.Length > 1);
            // A non-blank single URL takes precedence; DisplayMultiple sets it to null so media
            // sets take the second branch.
            if (!string.IsNullOrWhiteSpace(PdfUrl))
            {
                StartCoroutine(PreparePDF(PdfTitle, PdfUrl));
            }
            else if (Medias != null && Medias.Length > 0)
            {
                for (int i = 0; i < Medias.Length; i++)
                {
                    // check if id is not null

                    if (string.IsNullOrWhiteSpace(Medias[i].id)) continue;
                    VeldadorMedia filePage = Medias[i];
                    // A skipped media gets no container nor flag, so documents are counted apart
                    // from i; each closure keeps its own copy of the index.
                    int index = PdfIDs.Count;
                    PdfIDs.Add(filePage.id);
                    LogSent.Add(false);


                    // clone default button
                    Button buttonSwitch;
                    GameObject fill;
                    Transform content;
                    TextMeshProUGUI btnTextGUI;


                    // Document 0 reuses the prefab's button and ImageList with a selected label;
                    // each later one gets a clone of the template button with its fill hidden and
                    // a copy of ImageList as its container.
                    if (index > 0)
                    {
                        buttonSwitch = Instantiate(DefaultButtonSwitch, DocumentButtonsHolder).GetComponent<Button>();
                        fill = buttonSwitch.transform.Find("Fill").gameObject;
                        fill.SetActive(false);
                        // clone the content
                        content = Instantiate(ImageList, ImageList.parent);

                        // The buttons are hidden when there is a single document, so their text
                        // is looked for among inactive children too.
                        btnTextGUI = buttonSwitch.GetComponentInChildren<TextMeshProUGUI>(true);
                        btnTextGUI.color = unSelectedColor;
                    }
                    else
                    {
                        buttonSwitch = DefaultButtonSwitch.GetComponent<Button>();
                        fill = buttonSwitch.transform.Find("Fill").gameObject;

                        content = ImageList;
                        btnTextGUI = buttonSwitch.GetComponentInChildren<TextMeshProUGUI>(true);
                        btnTextGUI.color = selectedColor;
                    }

                    // Example: index = 0 gives "Document 01", index = 8 gives "Document 09",
                    // index = 9 gives "Document 10".
                    btnTextGUI.text = "Document " + (index < 9 ? "0" + (index + 1) : (index + 1).ToString());
                    // The header names the document shown: the first, then the one switched to.
                    if (index == 0) HeaderTitle.text = filePage.Title;
                    // Switching hides every container and clears every button's fill and label
                    // colour, relying on each button having its fill as child 0 and its label as
                    // child 1, then shows this document, points the ScrollRect at it and logs its
                    // id the first time it is selected.
                    buttonSwitch.onClick.AddListener(() =>
                    {

                        for (int i = 0; i < ImageList.parent.childCount; i++)
                        {
                            ImageList.parent.GetChild(i).gameObject.SetActive(false);
                        }
                        for (int i = 0; i < DocumentButtonsHolder.childCount; i++)
                        {
                            DocumentButtonsHolder.GetChild(i).GetChild(0).gameObject.SetActive(false);
                            DocumentButtonsHolder.GetChild(i).GetChild(1).GetComponent<TextMeshProUGUI>().color = unSelectedColor;
                        }
                        content.gameObject.SetActive(true);
                        HeaderTitle.text = filePage.Title;
                        fill.gameObject.SetActive(true);
                        btnTextGUI.color = selectedColor;

                        ScrollRect.content = content.GetComponent<RectTransform>();

                        if (index < LogSent.Count && !LogSent[index])
                        {
                            // The flag is set right after sending, without waiting for the result,
                            // so a failed send is not repeated on a later switch.
                            Log.Send(Log.LogTypeEnum.Pdf, PdfIDs[index])
                                .Then(() => { })
                                .Catch((err) =>
                                {
                                    Debug.LogError(err);
                                });
                            LogSent[index] = true;
                        }
                    });

                    // Any slug other than file_pdf is treated as an image.
                    if (filePage.mediaType.Slug == "file_pdf")
                    {
                        StartCoroutine(PreparePDF(filePage.Title, filePage.FullPath, index: index));
                    }
                    else // is an image
                    {
                        StartCoroutine(SetImageContent(filePage.FullPath, index));
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the texture into the first child of the container at the given index. On error
        /// only the message is logged and the container stays as it was; on success the reader is
        /// shown when ShowOnStart is set and the pictures are sized.
        /// </summary>
        public IEnumerator SetImageContent(string url, int index)
        {

            UnityWebRequest request = UnityWebRequestTexture.GetTexture(url);
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                Debug.LogError(request.error);
            }
            else
            {
                Transform content = ImageList.parent.GetChild(index);

                Texture2D imageTexture = DownloadHandlerTexture.GetContent(request);
                RawImage rawImage = content.GetChild(0).GetComponent<RawImage>();
                rawImage.enabled = true;
                rawImage.texture = imageTexture;
                if (ShowOnStart)
                    Show();
                yield return SetImages(index);

            }
        }

        /// <summary>
        /// All pages are fetched before any is rendered. Page 0 goes into the container's existing
        /// first child and each further page into a clone of it, so a container ends with one
        /// RawImage per page.
        /// </summary>
        private IEnumerator SetContent(PDFDocument document, int index = -1)
        {
            GameObject child0 = ImageList.GetChild(0).gameObject;

            PDFPage[] pages = new PDFPage[document.GetPageCount()];

            Transform ImageHolder = ImageList;

            if (index != -1)
            {
                ImageHolder = ImageList.parent.GetChild(index);
                child0 = ImageHolder.GetChild(0).gameObject;
            }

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
            for (int i = 0; i < document.GetPageCount(); i++)
            {
                RawImage image;
                if (i > 0)
                {
                    image = Instantiate(child0, ImageHolder, false).GetComponent<RawImage>();
                }
                else
                {
                    image = child0.GetComponent<RawImage>();
                }
                if (pages[i] != null)
                {
                    Vector2 size = pages[i].GetPageSize(2);
                    Texture2D pageTexture = new PDFRenderer().RenderPageToTexture(pages[i], (int)size.x, (int)size.y);
                    image.texture = pageTexture;
                }
            }
            if (ShowOnStart)
                Show();
            yield return SetImages(index);
        }

        /// <summary>
        /// Waits for images to be applied, sets their size, then shows the first document and hides the others.
        /// </summary>
        private IEnumerator SetImages(int index)
        {
            float ratio;
            RawImage rawImage;
            RectTransform thisRect;


            // One frame passes first so newly assigned textures and layout widths are in place
            // before sizes are read.
            yield return 0;

            // Every container is resized on each call, not only the one at index, so the last
            // document to finish loading also resizes those loaded earlier.
            for (int i = 0; i < ImageList.parent.childCount; i++)
            {
                var doc = ImageList.parent.transform.GetChild(i);
                thisRect = doc.GetComponent<RectTransform>();
                foreach (Transform image in doc)
                {
                    rawImage = image.GetComponent<RawImage>();
                    if (rawImage)
                    {
                        RectTransform rectTransform = image.GetComponent<RectTransform>();
                        // Height is the container width times the texture's aspect: a 1000 by 1500
                        // texture gives ratio 1.5, and in an 800-wide container the height becomes
                        // 1200.
                        ratio = (float)(rawImage.mainTexture).height / rawImage.mainTexture.width;
                        rectTransform.sizeDelta = new Vector2(0, thisRect.rect.width * ratio);
                    }
                }

            }
            var content = ImageList.parent.transform.GetChild(index);
            // Only index 0 stays visible; each later document is hidden once loaded until its
            // switch button is pressed.
            if (index > 0)
            {
                content.gameObject.SetActive(false);
            }
            else
            {
                content.gameObject.SetActive(true);
            }

        }

        private void Close()
        {
            // A callback replaces destruction entirely; without one the whole prefab instance is
            // destroyed from its root.
            if (OnClose != null)
            {
                OnClose(this);
                return;
            }
            Destroy(transform.root.gameObject);
        }

        private void ZoomPlus()
        {
            ZoomMinusButton.interactable = true;
            // Widens by a fifth of the screen width, capped at the reference width minus 150,
            // where zoom-in is disabled; with a 1920 reference width the cap is 1770.
            var width = ScrollViewRect.rect.width + Screen.width / 5f;
            if (width > m_CanvasScaler.referenceResolution.x - 150)
            {
                width = m_CanvasScaler.referenceResolution.x - 150;
                ZoomPlusButton.interactable = false;
            }
            // The normalized position is taken before resizing and restored later, so the view
            // stays at the same relative place.
            var pos = ScrollRect.normalizedPosition;
            ScrollViewRect.sizeDelta = new Vector2(width, 0);
            StartCoroutine(ResetScrollPosition(pos));
        }

        private void ZoomMinus()
        {
            ZoomPlusButton.interactable = true;
            // Narrows by a fifth of the reference width, not the screen width, down to a floor of
            // 300; with a 1920 reference, 1000 becomes 616 while 500 drops to 300 and disables
            // zoom-out.
            var width = ScrollViewRect.rect.width - m_CanvasScaler.referenceResolution.x / 5;
            if (width < 300)
            {
                width = 300;
                ZoomMinusButton.interactable = false;
            }
            var pos = ScrollRect.normalizedPosition;

            ScrollViewRect.sizeDelta = new Vector2(width, 0);
            StartCoroutine(ResetScrollPosition(pos));
        }

        private IEnumerator ResetScrollPosition(Vector2 pos)
        {
            // Two frames pass so the ScrollRect has rebuilt its layout for the new width before
            // the old position is put back.
            yield return 0;
            yield return 0;
            ScrollRect.normalizedPosition = pos;
        }

        bool IsFading = false;

        public void Show()
        {
            // A call made while any fade runs, in either direction, is ignored, so Show during a
            // Hide fade does nothing.
            if (!IsFading)
                StartCoroutine(Show_Coroutine());
        }

        private IEnumerator Show_Coroutine()
        {
            IsFading = true;
            // Raycasts are blocked from the start of the fade-in, but released only after a
            // fade-out ends.
            m_CanvasGroup.blocksRaycasts = true;

            while (m_CanvasGroup.alpha < 1)
            {
                m_CanvasGroup.alpha += Time.deltaTime * 2; // 2 for half a seconde
                if (m_CanvasGroup.alpha > 1)
                {
                    m_CanvasGroup.alpha = 1;
                }
                yield return 0;
            }
            IsFading = false;

            // send the log of the first page
            if (LogSent == null || LogSent.Count == 0 || !LogSent[0])
            {
                // Only media sets log here; a single-URL reader was logged by Display and has no
                // Medias.
                if (Medias != null && Medias.Length > 0)
                {
                    Log.Send(Log.LogTypeEnum.Pdf, Medias[0].id)
                        .Then(() => { })
                        .Catch((err) =>
                        {
                            Debug.LogError(err);
                        });
                    // Without flags (no media was listed) there is none to set.
                    if (LogSent != null && LogSent.Count > 0)
                        LogSent[0] = true;
                }
            }
        }

        public void Hide()
        {
            if (!IsFading)
                StartCoroutine(Hide_Coroutine());
        }

        private IEnumerator Hide_Coroutine()
        {
            IsFading = true;

            while (m_CanvasGroup.alpha > 0)
            {
                m_CanvasGroup.alpha -= Time.deltaTime * 2; // 2 for half a seconde
                if (m_CanvasGroup.alpha < 0)
                {
                    m_CanvasGroup.alpha = 0;
                }
                yield return 0;
            }
            // Input passes through only once the reader is fully transparent.
            m_CanvasGroup.blocksRaycasts = false;
            IsFading = false;
        }

        public void Destroy()
        {
            // Removes the whole prefab instance from its root, as Close does without a callback.
            Destroy(transform.root.gameObject);
        }

        private void DownloadPdf()
        {
            // Each media, image or PDF, is saved under the user's Downloads folder with the file
            // name taken from the end of its URL, each as its own coroutine running in parallel;
            // in single-URL mode the one PDF is saved the same way.
            if (Medias != null && Medias.Length > 0)
            {
                for (int i = 0; i < Medias.Length; i++)
                {
                    VeldadorMedia page = Medias[i];
                    string filename = Path.GetFileName(page.FullPath);
                    string downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Downloads", filename);

                    StartCoroutine(DownloadAndSavePDF(page.FullPath, downloadPath));
                }
            }
            else // special case -> single PDF viewing
            {
                string filename = Path.GetFileName(PdfUrl);
                string downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Downloads", filename);

                StartCoroutine(DownloadAndSavePDF(PdfUrl, downloadPath));
            }

        }


        private static IEnumerator DownloadAndSavePDF(string url, string destinationFilePath)
        {
            // The whole response is held in memory and written in one go, replacing any file of
            // the same name; a failure is only logged, with no notification.
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            if (request.isNetworkError || request.isHttpError)
            {
                Debug.LogError("Failed to download PDF: " + request.error);
            }
            else
            {
                File.WriteAllBytes(destinationFilePath, request.downloadHandler.data);
                Debug.Log("File downloaded and saved to: " + destinationFilePath);
                NotificationManager.Instance.CreateNotification(Notification.NotificationType.SUCCESS, "Le fichier a été téléchargé avec succès");
            }
        }
        #endregion
    }
}
