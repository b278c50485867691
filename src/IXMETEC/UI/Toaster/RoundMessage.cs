/*
 * Shows one modal message at a time on the 720p canvas, with an optional sprite and a row of
 * buttons, each bound to an action that receives the message. The canvas and prefab are loaded
 * lazily through properties that call Init. Display destroys any earlier message, instantiates the
 * prefab at the requested sort order, blocks the background and fills in text, image and buttons;
 * Hide frees the background and destroys the message. The first child of ButtonsField is a
 * template that is reused for the first button and cloned for the rest.
 */
namespace IXMETEC.UI.Toaster
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Tools = IXMETEC.Tools.Utilities;

    public class RoundMessage : MonoBehaviour
    {
        [SerializeField] private Image  m_Image;
        [SerializeField] private TMPro.TextMeshProUGUI m_Text;
        [SerializeField] private GameObject ButtonsField;
        private static RoundMessage CurrentlyDisplayed;
        private static Transform _Canvas;
        private static Transform m_Canvas
        {
            get
            {
                if (_Canvas == null)
                    Init();
                return _Canvas;
            }
            set => _Canvas = value;
        }
        private static GameObject _Prefab;
        private static GameObject Prefab
        {
            get
            {
                if (_Prefab == null)
                    Init();
                return _Prefab;
            }
            set => _Prefab = value;
        }
        public static void Init()
        {
            // Reloads both when either is missing, so once both are set, repeated calls do
            // nothing.
            if (_Canvas == null || _Prefab == null)
            {
                m_Canvas = Canvas720p.Get();
                Prefab = Resources.Load<GameObject>("Prefabs/Toaster/RoundMessage");
            }
        }
        public static RoundMessage DisplayOpaque(string text, string[] buttonNames, System.Action<RoundMessage>[] buttonActions, Sprite sprite = null, int sortOrder = 1)
        {
            RoundMessage msg = Display(text, buttonNames, buttonActions, sprite, sortOrder);
            // Sets the root Image to plain white, replacing the color and transparency the prefab
            // gives it.
            msg.GetComponent<Image>().color = Color.white;
            return msg;
        }
        public static RoundMessage Display(string text, string[] buttonNames, System.Action<RoundMessage>[] buttonActions, Sprite sprite = null, int sortOrder = 1)
        {
            // Validation passes when both arrays are null or both have the same length; on failure
            // nothing is shown and null is returned, so callers must check the result.
            if (!CheckValidity(buttonNames, buttonActions))
            {
                Debug.LogWarning("Try to display a RoundMessage... Check the length of button name & action lists.");
                return null;
            }
            if (CurrentlyDisplayed != null)
                Destroy(CurrentlyDisplayed.gameObject);
            CurrentlyDisplayed = Canvas720p.Instantiate(Prefab, sortOrder).GetComponent<RoundMessage>();
            Canvas720p.BlockBackground();
            CurrentlyDisplayed.m_Text.text = Tools.NonBreakableSpaces(text);
            // Without a sprite the image component is disabled; with one, the sprite keeps its
            // aspect ratio.
            if (sprite)
            {
                CurrentlyDisplayed.m_Image.enabled = true;
                CurrentlyDisplayed.m_Image.sprite = sprite;
                CurrentlyDisplayed.m_Image.preserveAspect = true;
            }
            else CurrentlyDisplayed.m_Image.enabled = false;
            CurrentlyDisplayed.SetButtons(buttonNames, buttonActions);
            return CurrentlyDisplayed;
        }
        private static bool CheckValidity(string[] buttonNames, System.Action<RoundMessage>[] buttonActions)
        {
            return (buttonNames == null && buttonActions == null) || buttonNames.Length == buttonActions.Length;
        }
        public void SetButtons(string[] buttonNames, System.Action<RoundMessage>[] buttonActions)
        {
            // none
            if (buttonNames == null || buttonNames.Length == 0)
            {
                ButtonsField.SetActive(false);
                return;
            }
            ButtonsField.SetActive(true);

            // Example: with names Oui and Non, clones left by an earlier call are removed, child 0
            // becomes Oui, and one clone of it becomes Non.
            ClearButtons();
            Transform defaultButton = ButtonsField.transform.GetChild(0);
            SetSingleButton(defaultButton.gameObject, buttonNames[0], buttonActions[0]);

            for (int i = 1; i < buttonNames.Length; i++)
            {
                // Clones are taken after the template is configured, so they start with its name
                // and text, which SetSingleButton then overwrites.
                SetSingleButton(Instantiate(defaultButton.gameObject, ButtonsField.transform), buttonNames[i], buttonActions[i]);
            }
        }
        private void SetSingleButton(GameObject buttonGO, string name, System.Action<RoundMessage> action)
        {
            Button button = buttonGO.GetComponent<Button>();
            Text text = buttonGO.transform.GetChild(0).GetComponent<Text>();

            buttonGO.name = text.text = name;
            // Clearing first matters for the template, which otherwise keeps the listener from an
            // earlier SetButtons call on the same message. The action receives this message so it
            // can call Hide.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => action(this));
        }
        private void ClearButtons()
        {
            // Keeps the first child, the template, and destroys every later one. Children are
            // collected first so the transform is not altered while it is enumerated, and Destroy
            // only takes effect at the end of the frame.
            if (ButtonsField.transform.childCount > 1)
            {
                bool first = false;
                List<Transform> childs = new List<Transform>();
                foreach (Transform t in ButtonsField.transform)
                {
                    if (!first) first = true;
                    else childs.Add(t);
                }
                foreach (Transform t in childs)
                    Destroy(t.gameObject);
            }
        }
        public void Hide()
        {
            try
            {
                // Clears the static reference whether or not this instance is the current one, and
                // the empty catch discards anything thrown by these steps.
                CurrentlyDisplayed = null;
                Canvas720p.FreeBackground();
                Destroy(gameObject);
            }
            catch { }
        }
        public static void HideAll()
        {
            // Does nothing when no message is shown.
            if (CurrentlyDisplayed != null)
                CurrentlyDisplayed.Hide();
        }
        /// <summary>
        /// Returns null after Hide, or when no message has been displayed.
        /// </summary>
        public static RoundMessage GetCurrentlyDisplayed() => CurrentlyDisplayed;
    }
}
