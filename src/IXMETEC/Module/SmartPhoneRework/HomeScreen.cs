/*
 * Home screen of the phone: a row of pages holding app icons, with arrow buttons that slide
 * between pages. A static instance lets AppScreen.AddApp register icons before any screen is
 * shown. Each registration fills the last page or starts a new one, wires the icon to
 * PhoneRework.ShowScreen and refreshes the arrows. Paging moves the pages container by the home
 * screen's own width.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UEvent = UnityEngine.Events;

namespace IXMETEC.Module.SmartPhoneRework
{
    public class HomeScreen : AScreen
    {
        /// <summary>
        /// Set in Awake; AddApp ignores calls while it is null.
        /// </summary>
        private static HomeScreen Instance;

        private Animator Animator;
        private Transform Pages;
        private RectTransform rtPages;

        private Button PreviousPage;
        private Button NextPage;
        private int CurrentPage = 0;

        /// <summary>
        /// Page width, taken from the screen's own size at Awake; each page step moves the
        /// container by this amount.
        /// </summary>
        private float xSize;

        private void Awake()
        {
            Instance = this;
            Animator = GetComponent<Animator>();
            Pages = transform.Find("Pages");
            rtPages = Pages.GetComponent<RectTransform>();

            PreviousPage = transform.Find("Arrows/Left").GetComponent<Button>();
            NextPage = transform.Find("Arrows/Right").GetComponent<Button>();
            xSize = GetComponent<RectTransform>().sizeDelta.x;
        }

        void Start()
        {
            PreviousPage.onClick.AddListener(ToPreviousPage);
            NextPage.onClick.AddListener(ToNextPage);
        }

        /// <summary>
        /// The left arrow is hidden on page 0 and the right arrow on the last page, so with a
        /// single page both are hidden. This runs only after a page change or an added app.
        /// </summary>
        void ResetArrows()
        {
            PreviousPage.gameObject.SetActive(CurrentPage != 0);
            NextPage.gameObject.SetActive(CurrentPage != Pages.childCount - 1);
        }

        void ToNextPage()
        {
            if (CurrentPage >= Pages.childCount - 1)
            {
                return;
            }
            CurrentPage++;
            // Moves the container by one width; with xSize 400, x goes from 0 to 400 on page 1 and
            // to 800 on page 2.
            rtPages.anchoredPosition = new Vector2(rtPages.anchoredPosition.x + xSize, rtPages.anchoredPosition.y);
            ResetArrows();
        }
        void ToPreviousPage()
        {
            if (CurrentPage <= 0)
            {
                return;
            }
            CurrentPage--;
            rtPages.anchoredPosition = new Vector2(rtPages.anchoredPosition.x + -xSize, rtPages.anchoredPosition.y);
            ResetArrows();
        }

        protected override void OnShow(params string[] data)
        {
            Animator.SetBool("Shown", true);
        }
        public override void Hide()
        {
            Animator.SetBool("Shown", false);
        }

        static public void AddApp(Type screen, Sprite icon, Color color, string title)
        {
            if (Instance != null)
            {
                Instance.AddAppSelf(screen, icon, color, title);
            }
        }

        void AddAppSelf(Type screen, Sprite icon, Color color, string title)
        {
            // New icons always go to the last page. A page that is full at six icons is cloned and
            // cut down to its first icon, which is then reused for the new app.
            var page = Pages.GetChild(Pages.childCount - 1);
            Transform iconButton;
            if (page.childCount == 6)
            {
                page = Instantiate(page, Pages, false);
                for (int i = 5; i > 0; i--)
                {
                    // At once, so an app added in the same frame counts this page's single icon.
                    DestroyImmediate(page.GetChild(i).gameObject);
                }
                iconButton = page.GetChild(0);
            }
            else
            {
                // Clones the page's first icon as a template, so the new icon appears after the
                // existing ones.
                iconButton = Instantiate(page.GetChild(0), page, false);
            }
            // Clears listeners carried over from the cloned icon, so the button opens only this
            // app's screen.
            iconButton.GetComponent<Button>().onClick.RemoveAllListeners();
            iconButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                PhoneRework.ShowScreen(screen);
            });
            iconButton.GetComponent<Image>().color = color;
            iconButton.Find("Icon").GetComponent<Image>().sprite = icon;
            iconButton.Find("Text").GetComponent<TextMeshProUGUI>().text = title;
            // Refreshing here shows the right arrow as soon as a second page exists.
            ResetArrows();
        }
    }
}
