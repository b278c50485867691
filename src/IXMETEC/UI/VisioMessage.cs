/*
 * Drives a video-message screen that offers one or more choice buttons. Display first resumes the
 * phone's video message if it is not already showing. For a single choice it reuses the template
 * button, child 0 of buttonHolder; otherwise it clones the template once per text and hides the
 * template. Each button calls its matching callback with this component. Hide clears the
 * animator's Active flag unless told not to, removes every clone and hides the holder.
 */
using System.Collections.Generic;
using TMPro;
using IXMETEC.Media;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace IXMETEC.UI
{
    public class VisioMessage : MonoBehaviour
    {
        /// <summary>
        /// True only while the object is active and the animator's Active flag, set by Show and
        /// cleared by Hide, is on.
        /// </summary>
        public bool IsActive => gameObject.activeSelf && m_Animator.GetBool("Active");

        private Animator m_Animator;
        public RawImage videoPlayerImage;
        public VideoPlayer videoSource;
        public CYOPPlayer cyopPlayer;
        public Button button;
        private GameObject buttonObj;
        private List<GameObject> buttonList;
        public RectTransform buttonHolder;

        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
        }

        private void Start()
        {
            Hide();
            // Hide has already run at this point; it touches only the animator and buttonHolder,
            // not the fields set here.
            buttonObj = button.gameObject;
            buttonList = new List<GameObject>();
            // Replaces the inspector references with components found on this same object.
            cyopPlayer = GetComponent<CYOPPlayer>();
            videoSource = GetComponent<VideoPlayer>();
        }

        public void Play(string uri, string json)
        {
        }

        /// <summary>
        /// Texts and callbacks are matched by index, so buttons needs at least as many entries as
        /// text.
        /// </summary>
        public void Display(string[] text, System.Action<VisioMessage>[] buttons)
        {
            if (!Phone.Instance.isShow || !Phone.Instance.visioMessageScreen.IsActive)
            {
                Phone.Instance.ResumeVisioMessage();
                cyopPlayer.PlayOneFrame();
            }

            // Clones from an earlier call are removed first. Unity applies Destroy at the end of
            // the frame, so they still count as children during this call.
            Clear();

            if (!buttonHolder.gameObject.activeSelf)
            {
                buttonHolder.gameObject.SetActive(true);
            }

            if (text.Length == 1)
            {
                buttonHolder.GetChild(0).gameObject.SetActive(true);
                buttonObj.GetComponentInChildren<TextMeshProUGUI>().text = text[0];
                // Listeners are replaced because the same template button is reused across calls.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => buttons[0].Invoke(this));
                return;
            }

            for (int i = 0; i < text.Length; i++)
            {
                GameObject currentChoice = Instantiate(buttonObj, buttonHolder);
                // The template may be hidden by an earlier call, and its clones with it.
                currentChoice.SetActive(true);
                currentChoice.GetComponentInChildren<TextMeshProUGUI>().text = text[i];
                // Copies i so each lambda captures its own index rather than the shared loop
                // variable's final value.
                int iCopy = i;
                currentChoice.GetComponent<Button>().onClick.AddListener(() => buttons[iCopy].Invoke(this));
            }
            buttonHolder.GetChild(0).gameObject.SetActive(false);
        }


        public void Hide(bool hideScreen = true)
        {
            if (hideScreen)
                m_Animator.SetBool("Active", false);

            Clear();
            if (buttonHolder.gameObject.activeSelf)
            {
                buttonHolder.gameObject.SetActive(false);
            }
        }

        private void Clear()
        {
            // Starts at 1 so the template at child 0 is kept.
            for (int i = 1; i < buttonHolder.childCount; i++)
            {
                Destroy(buttonHolder.GetChild(i).gameObject);
            }
        }

        public void Show()
        {
            m_Animator.SetBool("Active", true);
        }
    }
}
