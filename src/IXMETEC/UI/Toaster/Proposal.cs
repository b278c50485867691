/*
 * Shows one modal dialog at a time on the 720p canvas, built from a Resources prefab, with an
 * optional title, paged text, a looping video clip and a row of buttons whose actions receive the
 * dialog. Display destroys any dialog already shown, blocks the background and fills the new one;
 * Hide frees the background and destroys the dialog. Text split on '|' is shown one page at a time
 * through the continue button, and the action buttons stay hidden while that button is showing.
 * One button name starting with '_' turns its action into the continue action instead. Button
 * columns are resized one frame after the buttons are created, to fit their labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using IXMETEC.Module;
using IXMETEC.Tools;


namespace IXMETEC.UI.Toaster
{
    public class Proposal : MonoBehaviour
    {
        /// <summary>
        /// The one dialog on screen, shared by the static calls and cleared by Hide.
        /// </summary>
        static Proposal CurrentlyDisplayed;


        [Header("Title & Text")]
        [SerializeField] private TextMeshProUGUI m_Title;
        [SerializeField] private TextMeshProUGUI m_Text;


        [Header("Animated Gif")]
        [SerializeField] private VideoPlayer GifPlayer;
        [SerializeField] private RawImage GifDisplayImage;
        public enum Gifs { None, Applause, ApplauseGifts };
        /// <summary>
        /// None has no path; Display never passes None to SetAnimatedGif.
        /// </summary>
        static readonly Dictionary<Gifs, string> GifsAssetPath = new Dictionary<Gifs, string>()
        {
            { Gifs.Applause, "UI/AnimatedGifs/Applause" },
            { Gifs.ApplauseGifts, "UI/AnimatedGifs/Applause-Gifts" }
        };


        [Header("Buttons")]
        [SerializeField] private GameObject m_ButtonsField;
        [SerializeField] private Button m_ContinueButton;


        private static Transform _Canvas;
        private Action ButtonAsContinue;
        /// <summary>
        /// Reading the canvas or prefab lazily runs Init, so Display works without an earlier Init
        /// call.
        /// </summary>
        static Transform m_Canvas
        {
            get
            {
                if (_Canvas == null) Init();
                return _Canvas;
            }
            set => _Canvas = value;
        }

        private static GameObject _Prefab;
        static GameObject Prefab
        {
            get
            {
                if (_Prefab == null) Init();
                return _Prefab;
            }
            set => _Prefab = value;
        }

        public static void Init()
        {
            // If either the canvas or the prefab is missing, both are fetched again.
            if (_Canvas == null || _Prefab == null)
            {
                m_Canvas = Canvas720p.Get();
                Prefab = Resources.Load<GameObject>("Prefabs/Toaster/Proposal");
            }
        }


        void SetupAnimatedGif()
        {
            // The render texture is created only once per dialog instance.
            if (GifPlayer.targetTexture != null) return;

            Rect plane = (GifDisplayImage.transform as RectTransform).rect;

            // The texture matches the image's rect size in whole pixels, with a 24-bit depth
            // buffer.
            RenderTexture VideoTexture = new RenderTexture((int)plane.width, (int)plane.height, 24);
            GifDisplayImage.texture = GifPlayer.targetTexture = VideoTexture;

            GifPlayer.isLooping = true;
        }



        /// <summary>
        /// Static; consumed and cleared by the '_' continue action, so it applies to one dialog
        /// only.
        /// </summary>
        static string TriggerActivatorID;

        public static Proposal Display(string title, string text, string[] buttonNames, Action<Proposal>[] buttonActions, int sortOrder = 4) => 
            Display(title, text, Gifs.None, buttonNames, buttonActions, sortOrder);
        public static Proposal Display(string title, Gifs gif, string[] buttonNames, Action<Proposal>[] buttonActions, int sortOrder = 4) => 
            Display(title, null, gif, buttonNames, buttonActions, sortOrder);
        public static Proposal Display(string title, string text, Gifs gif, string[] buttonNames, Action<Proposal>[] buttonActions, int sortOrder = 4)
        {
            if (!CheckValidity(buttonNames, buttonActions))
            {
                Debug.LogWarning("Try to display a UI Proposal... Check the length of button name & action lists.");
                return null;
            }

            // Destroy takes effect at the end of the frame, but CurrentlyDisplayed points to the
            // new dialog right away.
            if (CurrentlyDisplayed != null)
                Destroy(CurrentlyDisplayed.gameObject);

            var go = Canvas720p.Instantiate(Prefab, sortOrder);
            Canvas720p.BlockBackground();
            CurrentlyDisplayed = go.GetComponent<Proposal>();

            CurrentlyDisplayed.SetTitle(title);
            // Buttons are set before the text, so SetText can see the continue action stored by
            // SetButtons in '_' mode.
            CurrentlyDisplayed.SetButtons(buttonNames, buttonActions);

            if (!string.IsNullOrEmpty(text))
                CurrentlyDisplayed.SetText(text);
            if (gif != Gifs.None)
                CurrentlyDisplayed.SetAnimatedGif(gif);
            // The continue button is active while more pages remain or in '_' mode, so the action
            // buttons are hidden until SetText shows them on the last page.
            if (CurrentlyDisplayed.m_ContinueButton.gameObject.activeSelf)
                CurrentlyDisplayed.HideButtons();

            return CurrentlyDisplayed;
        }

        static bool CheckValidity(string[] buttonNames, Action<Proposal>[] buttonActions)
        {
            // Passes when both arrays are null, meaning no buttons, or when their lengths match;
            // two names with one action returns false.
            return (buttonNames == null && buttonActions == null) || buttonNames.Length == buttonActions.Length;
        }

        public static void TriggerActivator(string trigger_id)
        {
            TriggerActivatorID = trigger_id;
        }

        private void SetTitle(string title)
        {
            // An empty title hides the title text object, while a non-empty one activates the
            // title's parent object.
            if(string.IsNullOrEmpty(title))
            {
                m_Title.transform.gameObject.SetActive(false);
                return;
            }
            
            m_Title.transform.parent.gameObject.SetActive(true);
            m_Title.text = Utilities.NormalizeString(title);
        }

        public void SetText(string text)
        {
            m_Text.gameObject.SetActive(true);
            // Literal backslash-n sequences become newlines, and the text is split only at the
            // first '|': "A|B|C" shows "A" now and keeps "B|C" for the continue button, giving one
            // page per click.
            string[] splittedText = Utilities.NonBreakableSpaces(text).Replace(@"\n", "\n").Split(new[] { "|" }, 2, StringSplitOptions.None);
            m_Text.text = Utilities.NormalizeString(splittedText[0]);
            // The same font size, weight and spacing are set again on every page.
            m_Text.fontSize = 20;
            m_Text.fontStyle = FontStyles.Bold;
            m_Text.characterSpacing = -2;

            if (splittedText.Length > 1)
            {
                // Si le texte a plus d'une parti, c'est forcément qu'il y a du texte supplémentaire à mettre dans le proposal & donc on doit
                // modifier le comportement du bouton de base pour ça.
                m_ContinueButton.gameObject.SetActive(true);
                m_ContinueButton.onClick.RemoveAllListeners();
                // Each click calls SetText again on the rest of the text, which repeats the split.
                m_ContinueButton.onClick.AddListener(() => SetText(splittedText[1]));
            }
            else
            {
                // Last page: the continue button either runs the '_' action or is hidden so the
                // action buttons can appear.
                m_ContinueButton.gameObject.SetActive(false);

                if (ButtonAsContinue != null)
                {
                    m_ContinueButton.gameObject.SetActive(true);
                    m_ContinueButton.onClick.RemoveAllListeners();
                    m_ContinueButton.onClick.AddListener(() => ButtonAsContinue());
                }
                else
                {
                    ShowButtons();
                }
            }
        }

        /// <summary>
        /// SetupAnimatedGif reads the image's rect size, so it runs only after the image has been
        /// activated and 50 ms have passed. Because the method is async void, callers cannot await
        /// it or catch its exceptions.
        /// </summary>
        public async void SetAnimatedGif(Gifs gif)
        {
            GifDisplayImage.gameObject.SetActive(true);
            await Task.Delay(50);
            SetupAnimatedGif();
            
            GifPlayer.clip = (Resources.Load(GifsAssetPath[gif], typeof(VideoClip)) as VideoClip);
            GifPlayer.SetDirectAudioMute(0, false);
            GifPlayer.Play();
            // The clip keeps looping, but the handler mutes its audio once the first loop ends; a
            // handler is added on each call.
            GifPlayer.loopPointReached += AnimatedGifEndReached;
        }

        private void AnimatedGifEndReached(VideoPlayer vp)
        {
            vp.SetDirectAudioMute(0, true);
        }

        public void SetButtons(string[] buttonNames, Action<Proposal>[] buttonActions)
        {
            // Null or empty names hide the whole button row.
            if (buttonNames == null || buttonNames.Length == 0)
            {
                m_ButtonsField.SetActive(false);
                return;
            }
            else if (buttonNames.Length == 1 && buttonNames[0].Length > 0 && buttonNames[0].Substring(0, 1) == "_")
            {
                // One name starting with '_' creates no button: its action becomes the continue
                // action and also releases any pending trigger. CurrentlyDisplayed is this dialog
                // here, because Display stores it before calling SetButtons.
                CurrentlyDisplayed.ButtonAsContinue = () =>
                {
                    buttonActions[0](CurrentlyDisplayed);
                    if (!string.IsNullOrWhiteSpace(TriggerActivatorID))
                    {
                        TriggerManager.Deactivate(TriggerActivatorID);
                        TriggerActivatorID = null;
                    }
                };
                return;
            }

            m_ButtonsField.SetActive(true);
            ClearButtons();
            UnityEngine.UI.Extensions.TableLayoutGroup tlg = m_ButtonsField.GetComponent<UnityEngine.UI.Extensions.TableLayoutGroup>();
            // A count that leaves 1 when divided by 3 sets two 200-wide columns: 4 or 7 names do,
            // while 3 names keep the prefab's widths.
            if ((buttonNames.Length - (buttonNames.Length / 3) * 3) == 1)
            {
                tlg.ColumnWidths = new float[] { 200, 200 };
            }
            RectTransform[] buttons = new RectTransform[buttonNames.Length];
            // The first child serves as the template; ClearButtons has removed any others, and
            // each extra button is cloned from it.
            var firstButton = m_ButtonsField.transform.GetChild(0);
            SetSingleButton(firstButton.gameObject, buttonNames[0], buttonActions[0]);
            buttons[0] = firstButton.GetComponent<RectTransform>();
            for (int i = 1; i < buttonNames.Length; i++)
            {
                GameObject newButton = Instantiate(firstButton.gameObject, m_ButtonsField.transform);
                SetSingleButton(newButton, buttonNames[i], buttonActions[i]);
                buttons[i] = newButton.GetComponent<RectTransform>();
            }

            StartCoroutine(CheckButtonSizes(tlg, buttons));
        }

        private IEnumerator CheckButtonSizes(UnityEngine.UI.Extensions.TableLayoutGroup tlg, RectTransform[] buttons)
        {
            // Needs a CanvasGroup on the dialog. The dialog is invisible and ignores input for one
            // frame while the layout gives each button its width.
            CanvasGroup cg = GetComponent<CanvasGroup>();
            cg.alpha = 0;
            cg.blocksRaycasts = false;
            yield return 0;
            float[] columnMaxSizes = new float[tlg.ColumnWidths.Length];
            float size;
            // Buttons fill the columns row by row, keeping the widest button in each column: with
            // 3 columns, column 0 gets the larger of buttons 0 and 3.
            for(int i = 0; i < buttons.Length;)
            {
                for(int column = 0; column < tlg.ColumnWidths.Length && i < buttons.Length; column++)
                {
                    size = buttons[i].sizeDelta.x;
                    i++;
                    
                    if (columnMaxSizes[column] < size)
                        columnMaxSizes[column] = size;
                }
            }
            float totalWidth = 0;
            float max = 0;
            for(int i = 0; i < tlg.ColumnWidths.Length; i++)
            {
                totalWidth += columnMaxSizes[i];
                if (max < columnMaxSizes[i])
                    max = columnMaxSizes[i];
            }
            float ratio = 1;
            // Columns are widened only when the widest button exceeds the first column. A total of
            // 1000 is scaled by 800/1000 = 0.8, and a scaled total above 520 widens the background
            // to that total plus 150.
            if (max > tlg.ColumnWidths[0])
            {
                if(totalWidth > 800)
                {
                    ratio = 800 / totalWidth;
                }
                for(int i = 0; i < tlg.ColumnWidths.Length; i++)
                {
                    tlg.ColumnWidths[i] = columnMaxSizes[i] * ratio;
                }
                if(totalWidth*ratio > 520)
                {
                    RectTransform background = GetComponent<RectTransform>();
                    background.sizeDelta = new Vector2(totalWidth * ratio + 150, background.sizeDelta.y);
                }
            }
            cg.alpha = 1;
            cg.blocksRaycasts = true;
        }
        
        private void SetSingleButton(GameObject buttonGO, string name, Action<Proposal> action)
        {
            Button button = buttonGO.GetComponent<Button>();
            TextMeshProUGUI text = buttonGO.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
            
            // A blank label becomes "Continuer", and the GameObject is renamed to match the label.
            if (string.IsNullOrWhiteSpace(name))
                buttonGO.name = text.text = "Continuer";
            else
                buttonGO.name = text.text = Utilities.NormalizeString(name);
            
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => action(this));
        }

        private void ClearButtons()
        {
            // The first child is kept as the template. The others are gathered into a list before
            // any are destroyed, so the loop never walks a hierarchy it is changing.
            if (m_ButtonsField.transform.childCount <= 1)
                return;

            bool first = false;
            var buttonsToDestroy = new System.Collections.Generic.List<Transform>();
            foreach (Transform t in m_ButtonsField.transform)
            {
                if (!first) { first = true; continue; }
                buttonsToDestroy.Add(t);
            }
            foreach (var t in buttonsToDestroy)
                Destroy(t.gameObject);
        }

        public void ShowButtons()
        { 
            m_ButtonsField.SetActive(true); 
        }

        public void HideButtons()
        {
            m_ButtonsField.SetActive(false);
        }


        /// <summary>
        /// Clears the static reference before destroying, so Display and HideAll stop seeing this
        /// dialog. Freeing the background matches the block made in Display.
        /// </summary>
        public void Hide()
        {
            try
            {
                CurrentlyDisplayed = null;
                GifPlayer.Stop();
                GifPlayer.clip = null;
                Canvas720p.FreeBackground();

                Destroy(gameObject);
            }
            catch { /* Déjà détruit */ }
        }

        public static void HideAll()
        {
            if (CurrentlyDisplayed != null)
                CurrentlyDisplayed.Hide();
        }

        public static Proposal GetCurrentlyDisplayed()
        {
            return CurrentlyDisplayed;
        }

        /************************************** DIVERS *************************************/

        IEnumerator ForceRebuild()
        {
            yield return 0;
            LayoutRebuilder.ForceRebuildLayoutImmediate(CurrentlyDisplayed.GetComponent<RectTransform>());
        }
    }
}
