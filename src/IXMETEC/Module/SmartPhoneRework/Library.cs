/*
 * Library app screen that lists video and document items, filtered by two toggle buttons and a
 * text search. Awake registers the app, loads the shared item prefab once, looks up its sprites
 * and child controls, wires the filter buttons and starts listening to the search field. Items
 * live in two dictionaries keyed by their object name, and every visibility pass walks both.
 * Search edits are collected and applied from Update after a short pause.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UEvent = UnityEngine.Events;

namespace IXMETEC.Module.SmartPhoneRework
{
    public class Library : AppScreen
    {
        private Animator Animator;
        /// <summary>
        /// Keys are the items' object names, which are also what the search matches.
        /// </summary>
        Dictionary<string, LibraryItem> Videos = new Dictionary<string, LibraryItem>();
        Dictionary<string, LibraryItem> Documents = new Dictionary<string, LibraryItem>();

        Sprite VideoSprite;
        Sprite DocumentSprite;

        Sprite VideoSpriteUnselected;
        Sprite DocumentSpriteUnselected;

        TMP_InputField SearchText;

        Button VideoFilter;
        Button DocumentFilter;

        Transform ItemContainer;

        bool ShowVideo = true;
        bool ShowDocument = true;

        Image VideoFilterImage;
        Image DocumentFilterImage;

        /// <summary>
        /// Static, so every Library shares one load of the item prefab; Init skips the load once it
        /// is set.
        /// </summary>
        static GameObject Prefab;
        protected override void OnShow(params string[] data)
        {
            Animator.SetBool("Shown", true);
        }
        public override void Hide()
        {
            Animator.SetBool("Shown", false);
        }

        public static void Init()
        {
            if (Prefab != null)
            {
                return;
            }
            Prefab = Resources.Load<GameObject>("UI/Phone/Library/LibraryItem");
        }

        protected override void Awake()
        {
            // Registers this app's icon on the home screen through AppScreen.
            base.Awake();
            Init();
            GetResources();
            SetVideoFilter();
            SetDocumentFilter();

            // The typed text is ignored; the change only marks the search as pending for Update.
            SearchText.onValueChanged.AddListener((string text) =>
            {
                OnSearchValueChange();
            });
            RetreiveContent();
        }

        private void GetResources()
        {
            Animator = GetComponent<Animator>();
            VideoSprite = Resources.Load<Sprite>("Modules/Phone/LibraryScreen/Icons/VideoIcon");
            VideoSpriteUnselected = Resources.Load<Sprite>("Modules/Phone/LibraryScreen/Icons/VideoIcon_Unselected");

            DocumentSprite = Resources.Load<Sprite>("Modules/Phone/LibraryScreen/Icons/DocumentIcon");
            DocumentSpriteUnselected = Resources.Load<Sprite>("Modules/Phone/LibraryScreen/Icons/DocumentIcon_Unselected");

            // Each path must exist under this screen; a missing one leaves Find null, and the
            // GetComponent call on it throws.
            VideoFilter = transform.Find("Rotation/SearchBar/VideoFilter").GetComponent<Button>();
            DocumentFilter = transform.Find("Rotation/SearchBar/DocumentFilter").GetComponent<Button>();

            SearchText = transform.Find("Rotation/SearchBar/TextField/Text").GetComponent<TMP_InputField>();
            ItemContainer = transform.Find("Rotation/List/Viewport/Content").GetComponent<Transform>();
        }

        private void SetVideoFilter()
        {
            VideoFilterImage = VideoFilter.GetComponent<Image>();
            VideoFilter.onClick.AddListener(() =>
            {
                // Each click flips the filter, shows the selected or unselected icon and
                // re-applies the search at once, without the typing delay.
                ShowVideo = !ShowVideo;
                if (ShowVideo)
                {
                    VideoFilterImage.sprite = VideoSprite;
                }
                else
                {
                    VideoFilterImage.sprite = VideoSpriteUnselected;
                }
                UpdateSearch();
            });
        }
        private void SetDocumentFilter()
        {
            // Mirrors SetVideoFilter for documents, with its own flag and icons.
            DocumentFilterImage = DocumentFilter.GetComponent<Image>();
            DocumentFilter.onClick.AddListener(() =>
            {
                ShowDocument = !ShowDocument;
                if (ShowDocument)
                {
                    DocumentFilterImage.sprite = DocumentSprite;
                }
                else
                {
                    DocumentFilterImage.sprite = DocumentSpriteUnselected;
                }
                UpdateSearch();
            });
        }

        private void RetreiveContent()
        {
            Init();
        }

        private void CreateDocument(Veldador.Modele.VeldadorMedia doc)
        {
            // Items without a name are skipped.
            if (string.IsNullOrWhiteSpace(doc.Name))
            {
                return;
            }
            var Item = Instantiate(Prefab, ItemContainer).GetComponent<LibraryItem>();
            Item.SetContent(DocumentSprite, doc.Name, doc.Description, () =>
            {
            });
            // The name joins name, description and id with spaces, e.g. "Guide Intro 7", so the
            // search also matches the description and id. Dictionary.Add throws if two documents
            // give the same name.
            Item.gameObject.name = doc.Name + " " + doc.Description + " " + doc.id;
            Documents.Add(Item.gameObject.name, Item);
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, but the dictionaries are emptied now, so
        /// later searches no longer see the items.
        /// </summary>
        public void Clear()
        {
            foreach (var v in Videos.Keys)
            {
                Destroy(Videos[v].gameObject);
            }
            Videos.Clear();
            foreach (var d in Documents.Keys)
            {
                Destroy(Documents[d].gameObject);
            }
            Documents.Clear();
        }

        private void Update()
        {
            if (SearchValueChanged)
            {
                // The search runs once the field has been still for more than 0.3 seconds; typing
                // at 0 and 0.2 seconds applies the filter on the first frame after 0.5 seconds.
                if ((DateTime.Now - lastChange).TotalSeconds > .3f)
                {
                    UpdateSearch();
                    SearchValueChanged = false;
                }
            }
        }

        bool SearchValueChanged = false;
        DateTime lastChange;
        void OnSearchValueChange()
        {
            SearchValueChanged = true;
            lastChange = DateTime.Now;
        }

        void UpdateSearch()
        {
            // An item shows only when its type filter is on and its key matches the search.
            foreach (var video in Videos.Keys)
            {
                Videos[video].gameObject.SetActive(ShowVideo && Filter(video));
            }
            foreach (var doc in Documents.Keys)
            {
                Documents[doc].gameObject.SetActive(ShowDocument && Filter(doc));
            }
        }

        bool Filter(string key)
        {
            // An empty search matches everything.
            if (SearchText.text == "")
            {
                return true;
            }
            // Escaping makes the search a literal, case-insensitive substring test, so "a.b"
            // matches only the text "a.b" and "GUIDE" matches "Guide".
            return System.Text.RegularExpressions.Regex.Match(key, System.Text.RegularExpressions.Regex.Escape(SearchText.text), System.Text.RegularExpressions.RegexOptions.IgnoreCase).Success;
        }

        private void Sort()
        {
            List<Transform> copy = new List<Transform>();
            // Children are detached from last to first, so the remaining indices stay valid while
            // removing.
            for (int i = ItemContainer.childCount - 1; i >= 0; i--)
            {
                var child = ItemContainer.GetChild(i);
                copy.Add(child);
                child.parent = null;
            }

            copy.Sort((t1, t2) =>
            {
                // string.CompareTo uses the current culture's ordering.
                return t1.name.CompareTo(t2.name);
            });

            foreach (var t in copy)
            {
                // Re-parenting appends each item as the last child, so the container ends up in
                // sorted name order.
                t.parent = ItemContainer;
            }
        }
    }
}
