using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Veldador;
using Veldador.Modele;
using TMPro;
using IXMETEC.Module;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace IXMETEC.Module
{
    /// <summary>
    /// The library is able to display a filtered list of uploaded files (currently documents and videos) and allow to downdload one or several selected ones.
    /// One can search for a specific media within the library with a search bar. The result are filtered dynamically.
    /// </summary>
    public class Library : MonoBehaviour
    {
        /// <summary>
        /// A dictionnary containning links to video medias indexed by their name.
        /// </summary>
        private Dictionary<string, LibraryItem> Videos = new Dictionary<string, LibraryItem>();
        /// <summary>
        /// A dictionnary containning links to pdf medias indexed by their name.
        /// </summary>
        private Dictionary<string, LibraryItem> Documents = new Dictionary<string, LibraryItem>();
        /// <summary>
        /// A dictionnary containning links to media selected for donwload indexed by their id.
        /// </summary>
        private Dictionary<string, LibraryItem> MediaToDownload = new Dictionary<string, LibraryItem>();

        /// <summary>
        /// Input field to search for a given file in the library by its name. The result are filtered dynamically.
        /// </summary>
        [SerializeField] TMP_InputField SearchText;
        /// <summary>
        /// Container of the library items.
        /// </summary>
        [SerializeField] Transform ItemContainer;
        /// <summary>
        /// Library item template from which the items of the medias are instantiated.
        /// </summary>
        [SerializeField] LibraryItem Template;
        /// <summary>
        /// Reference to the video filter button, which allows to show (or hide) the video medias from the library.
        /// </summary>
        [Header("Filter Buttons")]
        [SerializeField] LibraryFilterButton VideoFilter;
        /// <summary>
        /// Reference to the document filter button, which allows to show (or hide) the document medias from the library.
        /// </summary>
        [SerializeField] LibraryFilterButton DocumentFilter;
        /// <summary>
        /// Reference to the download button, which allows to download all the selected medias from the library into the user's Downloads folder.
        /// </summary>
        [SerializeField] LibraryDownloadButton DownloadButton;

        /// <summary>
        /// Event raised when the library is hidden.
        /// </summary>
        public static event Action OnClose;

        /// <summary>
        /// Reference to itself for singleton pattern.
        /// </summary>
        private static Library Instance;

        /// <summary>
        /// Shows or hides the video medias in the library.
        /// </summary>
        private bool ShowVideo;
        /// <summary>
        /// Shows or hides the document medias in the library.
        /// </summary>
        private bool ShowDocument;

        /// <summary>
        /// Stores the time of the last search done in the library.
        /// </summary>
        private DateTime lastChange;
        /// <summary>
        /// Keeps track if the value changed. The filtering is done automatically after 0.3 seconds of inactivity in the search bar (i.e. you need
        /// to stop typing letter before the library will update).
        /// </summary>
        private bool SearchValueChanged;

        /// <summary>
        /// Default text initially set in the search bar.
        /// </summary>
        private string defaultText;

        /// <summary>
        /// Initializing the singleton pattern for the library. Adding listener to the search input field change. Hide the library at starting of the 
        /// software.
        /// </summary>
        private void Awake()
        {
            Debug.Log("test de debug");

            // Singleton: later copies are destroyed and never register listeners.
            if (Instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            Instance = this;

            DontDestroyOnLoad(gameObject);

            SetFilterAndDownloadButtons();

            // Captured before any typing. Filter treats this text like an empty search.
            defaultText = this.SearchText.text;

            // Each keystroke only stamps the time. Update applies the search once typing pauses.
            SearchText.onValueChanged.AddListener((string text) =>
            {
                OnSearchValueChange();
            });

            // The library starts hidden, and OnClose is raised once at startup as well.
            HideSelf();
        }

        /// <summary>
        /// Task oriented function to get the full list of documents and videos, instantiate their items and then update the search in the library.
        /// </summary>
        private async Task GetMedias()
        {
            // Documents are fetched first and videos second, one after the other. A null result
            // from either is ignored.
            VeldadorMedia[] documents = await GetMedias("pdf");
            VeldadorMedia[] videos = await GetMedias("video_start");
            List<VeldadorMedia> medias = new List<VeldadorMedia>();

            if (documents != null)
                medias.AddRange(documents);

            if (videos != null)
                medias.AddRange(videos);

            // List.Sort throws InvalidOperationException unless VeldadorMedia provides a comparison.
            medias.Sort();

            // The items are reused from the last showing, so they are registered anew.
            Videos.Clear();
            Documents.Clear();

            // The template is shown only when there is at least one media.
            Template.gameObject.SetActive(medias.Count > 0);
            Utilities.InstantiateFromTemplate<LibraryItem>(Template, medias.Count, (index, item) => {
                item.SetMedia(medias[index], Documents, Videos);
            });

            // Runs after every item is set up so the current filters and search apply to them.
            UpdateSearch();
        }

        /// <summary>
        /// Initialize the video, document and download buttons with adequate listener when the library is awaking.
        /// </summary>
        private void SetFilterAndDownloadButtons()
        {
            VideoFilter.AddListener(ToggleVideos);
            VideoFilter.Activate(true);
            ShowVideo = true;

            DocumentFilter.AddListener(ToggleDocuments);
            DocumentFilter.Activate(true);
            ShowDocument = true;

            DownloadButton.AddListener(DownloadSelected);
            // Download stays disabled until a media is selected.
            DownloadButton.Activate(false, new VeldadorMedia[0]);
        }

        /// <summary>
        /// Hides or shows the video files from the library. Update the filtered list accordingly.
        /// </summary>
        private void ToggleVideos()
        {
            ShowVideo = !ShowVideo;
            VideoFilter.Activate(ShowVideo);
            UpdateSearch();
        }

        /// <summary>
        /// Hides or shows the document files from the library. Update the filtered list accordingly.
        /// </summary>
        private void ToggleDocuments()
        {
            ShowDocument = !ShowDocument;
            DocumentFilter.Activate(ShowDocument);
            UpdateSearch();
        }

        /// <summary>
        /// Called when the download button is pressed to download the selected medias to the local folder.
        /// </summary>
        private void DownloadSelected()
        {
            // Starts one download per selected media, all running at once. Files sharing a name
            // overwrite each other in Downloads.
            foreach (LibraryItem item in MediaToDownload.Values)
            {
                string name = System.IO.Path.GetFileName(item.Media.FullPath);
                // WriteAllBytes throws DirectoryNotFoundException if the Downloads folder does not
                // exist.
                var destinationFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Downloads", name);
                StartCoroutine(DownloadAndSavePDF(item.Media.FullPath, destinationFilePath));
            }
        }

        /// <summary>
        /// Fetches the medias referenced by the logs of the given type.
        /// </summary>
        /// <param name="type">Type of the media (i.e. pdf or video_start).</param>
        public async Task<VeldadorMedia[]> GetMedias(string type)
        {
            // Collects the data key of every log of this type, then resolves them all in a single
            // media request.
            string[] medias = (await Utilities.AwaitPromise<Log[]>(Log.GetTypeLogs(type))).Select((x) =>
            {
                return x.DataKey;
            }).ToArray();

            return await Utilities.AwaitPromise<VeldadorMedia[]>(VeldadorMedia.Get(medias));
        }

        /// <summary>
        /// Clear the library from all medias.
        /// </summary>
        public void Clear()
        {
            foreach (string key in Videos.Keys)
            {
                Destroy(Videos[key].gameObject);
            }

            Videos.Clear();

            foreach (string key in Documents.Keys)
            {
                Destroy(Documents[key].gameObject);
            }

            Documents.Clear();
        }

        /// <summary>
        /// Called each frame to update the video and document selection files in the library display.
        /// </summary>
        private void Update()
        {
            if (SearchValueChanged)
            {
                // Debounce: the search reruns once the input has been idle for more than 0.3 s.
                // Typing at 0.0, 0.2 and 0.4 s filters once, just after 0.7 s.
                if ((DateTime.Now - lastChange).TotalSeconds > 0.3f)
                {
                    UpdateSearch();
                    SearchValueChanged = false;
                }
            }
        }

        /// <summary>
        /// Sets the state of the variable SearchValueChanged to true and update the last change timestamp.
        /// </summary>
        private void OnSearchValueChange()
        {
            SearchValueChanged = true;
            lastChange = DateTime.Now;
        }


        /// <summary>
        /// Function called by either the search bar, the document and video filter buttons to update the library with the list of medias.
        /// </summary>
        private void UpdateSearch()
        {
            foreach (string key in Videos.Keys)
            {
                // With both filters off, no type filter applies and only the search decides.
                if (!ShowVideo && !ShowDocument)
                {
                    Videos[key].gameObject.SetActive(Filter(key));
                }
                else {
                    Videos[key].gameObject.SetActive(ShowVideo && Filter(key));
                }
            }

            foreach (string key in Documents.Keys)
            {
                if (!ShowVideo && !ShowDocument)
                {
                    Documents[key].gameObject.SetActive(Filter(key));
                }
                else {
                    Documents[key].gameObject.SetActive(ShowDocument && Filter(key));
                }
            }
        }

        /// <summary>
        /// Filter the library to dinamically show media according to word contained in the search bar, this will update the shown medias.
        /// </summary>
        /// <param name="key">Name of the media personalized by the uploader.</param>
        private bool Filter(string key)
        {
            // An empty search or the default text matches everything.
            if (SearchText.text == "" || SearchText.text == defaultText)
            {
                return true;
            }

            // Escaping makes the search a literal, case-insensitive substring match, so "a.b"
            // matches only a real dot.
            return Regex.Match(key, Regex.Escape(SearchText.text), RegexOptions.IgnoreCase).Success;
        }

        /// <summary>
        /// Activate the library GameObject and then update the list of medias shown.
        /// </summary>
        public void ShowSelf()
        {
            gameObject.SetActive(true);
            // The task is not awaited. ShowSelf returns before the medias arrive, and the list
            // fills in later.
            GetMedias();
        }

        /// <summary>
        /// Shows the library instance if there is one.
        /// </summary>
        public static void Show()
        {
            if (Instance != null) Instance.ShowSelf();
        }

        /// <summary>
        /// Deactivates the library GameObject and raises OnClose.
        /// </summary>
        public void HideSelf()
        {
            gameObject.SetActive(false);

            // The null-conditional call covers the case where nothing is subscribed.
            OnClose?.Invoke();
        }

        /// <summary>
        /// Hides the library instance if there is one.
        /// </summary>
        public static void Hide()
        {
            if (Instance != null) Instance.HideSelf();
        }

        /// <summary>
        /// Downloads a single media from the library into the user's Downloads folder.
        /// </summary>
        /// <param name="media">Media to download.</param>
        public static void DownloadOneMedia(VeldadorMedia media)
        {
            string name = System.IO.Path.GetFileName(media.FullPath);
            var destinationFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/Downloads", name);
            // Needs an existing Instance to run the coroutine on.
            Instance.StartCoroutine(DownloadAndSavePDF(media.FullPath, destinationFilePath));
        }

        /// <summary>
        /// Adds media to download to the list of media to download or removes media from the download list depending if the media is selected (clicked).
        /// </summary>
        /// <param name="isSelected">Boolean to check if the media is selected or not. If not, the media will be removed from the download list.</param>
        /// <param name="media">Media to add or remove.</param>
        public static void AddOrRemoveMediaToDownloadList(bool isSelected, VeldadorMedia media)
        {
            if (isSelected)
            {
                // Keyed by media id, so selecting the same media twice adds it only once.
                if (!Instance.MediaToDownload.ContainsKey(media.id))
                    Instance.MediaToDownload.Add(media.id, new LibraryItem() { Media = media });
            }
            else
            {
                Instance.MediaToDownload.Remove(media.id);
            }

            if (Instance.MediaToDownload.Count > 0)
            {
                // The button always receives the full current selection.
                Instance.DownloadButton.Activate(true, Instance.MediaToDownload.Values.Select((x) => { return x.Media; }).ToArray());
            }
            else
            {
                Instance.DownloadButton.Activate(false, new VeldadorMedia[0]);
            }
        }
        /// <summary>
        /// Download processing with Unity Web Request and addition of a new notification at the end of the process.
        /// </summary>
        /// <param name="url">URL of the file to download.</param>
        /// <param name="destinationFilePath">Destination of the file (User's profile path with downdload folder).</param>
        private static System.Collections.IEnumerator DownloadAndSavePDF(string url, string destinationFilePath)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            yield return request.SendWebRequest();

            // Failures are only logged. The success notification appears only after the file is
            // written.
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.LogError("Failed to download PDF: " + request.error);
            }
            else
            {
                // An existing file with the same name is overwritten.
                System.IO.File.WriteAllBytes(destinationFilePath, request.downloadHandler.data);
                Debug.Log("File downloaded and saved to: " + destinationFilePath);
                NotificationManager.Instance.CreateNotification(Notification.NotificationType.SUCCESS, "Le fichier a été téléchargé avec succès");
            }
        }
    }
}
