/*
 * Shows a single binder window built from a prefab loaded from Resources, with two tabs whose menu
 * buttons switch between matching content panels. The static Display methods close any binder
 * already open, instantiate a new one and keep it in CurrentlyDisplayed. The instance wires its
 * buttons in Start, so a tab requested at display time is selected by a coroutine one frame later.
 * While a binder is open, two panels of Loge_LocalTechniqueController are deactivated; Close
 * reactivates them, raises OnClose, plays a sound and destroys the object, and the menu's close
 * button asks for confirmation first.
 */
namespace IXMETEC.Module
{
    using System.Collections;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class BinderManager : MonoBehaviour
    {
        [SerializeField] private Transform Menu;
        [SerializeField] private Transform PanelsContainer;

        private static GameObject Prefab;

        /// <summary>
        /// At most one binder is tracked; Display replaces it only after closing the previous one.
        /// </summary>
        public static BinderManager CurrentlyDisplayed;
        private CanvasGroup _CanvasGroup;

        /// <summary>
        /// Tab colors, set in Start to black and white with the same reduced alpha; ShowTab swaps
        /// them between the selected tab and the previous one.
        /// </summary>
        Color white, black;

        public enum Tab { Revision, Methodologie };
        Dictionary<Tab, Image> TabBackgrounds = new Dictionary<Tab, Image>();
        Dictionary<Tab, TextMeshProUGUI> MenuTexts = new Dictionary<Tab, TextMeshProUGUI>();
        Dictionary<Tab, GameObject> Tabs = new Dictionary<Tab, GameObject>();
        Dictionary<Tab, GameObject> Panels = new Dictionary<Tab, GameObject>();

        public delegate void BinderEvent();
        /// <summary>
        /// Raised by Close before the sound plays and the object is destroyed, whether Close was
        /// reached through the dialog, Display or Hide.
        /// </summary>
        public static BinderEvent OnClose;

        /// <summary>
        /// Starts at the enum's first value, Revision, so the Revision tab counts as already
        /// selected and ShowTab(Tab.Revision) does nothing until another tab has been shown.
        /// </summary>
        private Tab CurrentTab;

        // --------------------------------------------------------
        // Methods

        public static void Init()
        {
            // The prefab is loaded only once, and Revision's item prefab is loaded along with it.
            if (Prefab != null)
                return;
            Prefab = Resources.Load<GameObject>("Prefabs/Modules/Binder/Binder");
            Revision.Init();
        }
        public static void Display()
        {
            if (Prefab == null) Init();
            // Closing the old binder first fires OnClose and reactivates the panels; the new
            // binder's Start deactivates them again afterwards.
            if (CurrentlyDisplayed != null)
                CurrentlyDisplayed.Close();
            CurrentlyDisplayed = Instantiate(Prefab).GetComponent<BinderManager>();
            IXMETEC.Audio.SoundManager.PlaySound("OBJECT-ON");
        }
        public static void Display(Tab tab, string mesID) { }
        public static void Display(Tab tab, System.Action callback = null)
        {
            Display();
            CurrentlyDisplayed.StartCoroutine(CurrentlyDisplayed._Display(tab, callback));
        }
        /// <summary>
        /// Waits one frame so the new instance's Start has filled the tab dictionaries before
        /// ShowTab indexes them, then waits another frame before the callback. Unity keeps
        /// coroutines running on a disabled component, so the enabled = false at the end of Start
        /// does not stop this.
        /// </summary>
        private IEnumerator _Display(Tab tab, System.Action callback)
        {
            yield return 0;
            CurrentlyDisplayed.ShowTab(tab);
            yield return 0;
            if (callback != null)
                callback();
        }

        private void Awake()
        {
            // Uses the sort order reserved for the binder; CloseOnCLick places its dialog one
            // level above it.
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
                canvas.sortingOrder = Parameters.UISortOrder.Binder;
            _CanvasGroup = GetComponent<CanvasGroup>();
        }
        private void Start()
        {
            float transparency = .9140625f;
            white = Color.white;
            black = Color.black;
            white.a = black.a = transparency;

            Tabs.Add(Tab.Revision, Menu.Find("Revisions").gameObject);
            Tabs.Add(Tab.Methodologie, Menu.Find("Methodologie").gameObject);

            foreach (Tab tab in Tabs.Keys)
            {
                // The label is the tab object's second child (index 1), and the tab's own Image
                // serves as its background.
                MenuTexts.Add(tab, Tabs[tab].transform.GetChild(1).GetComponent<TextMeshProUGUI>());
                TabBackgrounds.Add(tab, Tabs[tab].GetComponent<Image>());
            }
            // Each foreach iteration has its own tab variable, so each listener shows its own tab.
            foreach (Tab tab in Tabs.Keys)
                Tabs[tab].GetComponent<Button>().onClick.AddListener(() => ShowTab(tab));

            Menu.Find("Close").GetComponent<Button>().onClick.AddListener(CloseOnCLick);

            Panels.Add(Tab.Revision, PanelsContainer.Find("Revision").gameObject);
            Panels.Add(Tab.Methodologie, PanelsContainer.Find("Methodologie").gameObject);

            Places.Loge_LocalTechniqueController.DeactivatePanels(
                Places.Loge_LocalTechniqueController.Panel.Binder,
                Places.Loge_LocalTechniqueController.Panel.StandUp
            );
            
            // Only the component is disabled, so the binder stays visible and its button listeners
            // still call into it.
            this.enabled = false;
        }

        public void ShowTab(Tab tab)
        {
            // Example: with Revision current, ShowTab(Methodologie) gives Methodologie a white
            // background and black text, gives Revision a black background and white text, hides
            // the Revision panel and shows the Methodologie panel.
            if (CurrentTab == tab)
                return;
            MenuTexts[tab].color = TabBackgrounds[CurrentTab].color = black;
            MenuTexts[CurrentTab].color = TabBackgrounds[tab].color = white;

            Panels[CurrentTab].SetActive(false);
            Panels[tab].SetActive(true);
            CurrentTab = tab;
        }
        public static void UnlockTab(Tab tab)
        {
            // Does nothing when no binder is open; otherwise it reads Tabs, which is filled only
            // once that binder's Start has run.
            if (CurrentlyDisplayed != null)
                CurrentlyDisplayed.Tabs[tab].GetComponent<Button>().interactable = true;
        }
        public static void LockTab(Tab tab)
        {
            if (CurrentlyDisplayed != null)
                CurrentlyDisplayed.Tabs[tab].GetComponent<Button>().interactable = false;
        }
        private void CloseOnCLick()
        {
            // The first action closes the binder and hides the dialog, and the second only hides
            // the dialog; sorting one above the binder keeps the dialog in front of it.
            UI.Toaster.Proposal.Display(
                "Classeur", 
                "Souhaitez-vous fermer le classeur ?", 
                new[] { "Oui", "Non" },
                new System.Action<UI.Toaster.Proposal>[] 
                { 
                    p => { Close(); p.Hide(); },
                    p => { p.Hide(); }
                },
                sortOrder: Parameters.UISortOrder.Binder + 1
            );
        }
        public void Close()
        {
            Places.Loge_LocalTechniqueController.ActivatePanels(
                Places.Loge_LocalTechniqueController.Panel.Binder,
                Places.Loge_LocalTechniqueController.Panel.StandUp
            );

            if (OnClose != null)
                OnClose();
            Audio.SoundManager.PlaySound("OBJECT-OFF");
            Destroy(gameObject);
        }
        public static void Hide()
        {
            // A binder closed through its dialog is destroyed, which ?. would not see.
            if (CurrentlyDisplayed != null)
                CurrentlyDisplayed.Close();
        }
    }
}
