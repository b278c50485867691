/*
 * Single phone overlay that owns the orientation state, the set of screens and the home buttons.
 * Init instantiates the phone prefab. Awake keeps the first instance as the static one and indexes
 * every child AScreen by its type, so the static methods all act on that instance and need it to
 * exist. ShowScreen hides the current app screen, shows the next one and records it, with null
 * meaning hidden. Every home button goes through OnHomeButton, which first runs a pending ring
 * action, then either closes the phone from home, firing a one-shot hide callback, or returns to
 * home.
 */
using System;
using System.Collections.Generic;
using IXMETEC.Tools;
using IXMETEC.Module.SmartPhoneRework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UEvent = UnityEngine.Events;

namespace IXMETEC.Module.SmartPhoneRework
{
    public class PhoneRework : MonoBehaviour
    {
        public enum State
        {
            Hidden,
            VerticallyShown,
            HorizontallyShown
        }

        static private PhoneRework Instance;

        /// <summary>
        /// Reads the animator's "State" integer back as the enum; with no phone or no animator, it
        /// reports Hidden.
        /// </summary>
        public static State CurrentState
        {
            get
            {
                if (Instance == null || Instance.Animator == null)
                {
                    return State.Hidden;
                }
                return (State)Instance.Animator.GetInteger("State");
            }
        }

        private Image FocusImage;
        private Button Outside;
        private Animator Animator;
        private Button HomeButton;
        private Button BlueHomeButton;
        private Animator BlueHomeButtonAnimator;

        Action OnHideCallback;
        Action OnRing;

        public static void Init()
        {
            Instantiate(Resources.Load<GameObject>("UI/Phone/Canvas_Phone"));
        }

        void Awake()
        {
            if (Instance != null)
            {
                TaggedLog.LogError(TaggedLog.LogTag.Manager, "Trying to instantiate another Phone");
                // Only this component is destroyed; its GameObject stays.
                Destroy(this);
                return;
            }
            Instance = this;

            Outside = transform.Find("Outside").GetComponent<Button>();
            FocusImage = Outside.GetComponent<Image>();

            Animator = GetComponent<Animator>();

            BlueHomeButton = transform.Find("BlueHomeButton").GetComponent<Button>();
            BlueHomeButtonAnimator = BlueHomeButton.GetComponent<Animator>();

            HomeButton = transform.Find("SmartPhone/Bottom/HomeButton").GetComponent<Button>();

            // The screens are the phone's own children, one of each type.
            Screens = new Dictionary<Type, AScreen>();
            // A second screen of the same type makes Dictionary.Add throw.
            foreach (var screen in GetComponentsInChildren<AScreen>())
                Screens.Add(screen.GetType(), screen);
        }

        void Start()
        {
            // The phone survives scene loads, so Instance stays valid across scenes.
            DontDestroyOnLoad(gameObject);

            // Outside, the home button and the blue button all share one handler.
            Outside.onClick.AddListener(OnHomeButton);
            HomeButton.onClick.AddListener(OnHomeButton);
            BlueHomeButton.onClick.AddListener(OnHomeButton);
        }

        void Update()
        {
            // Keypad 0, 1 and 2 set the hidden, vertical and horizontal states directly.
            if (Input.GetKeyDown(KeyCode.Keypad0))
            {
                SetState(State.Hidden);
            }
            else if (Input.GetKeyDown(KeyCode.Keypad1))
            {
                SetState(State.VerticallyShown);
            }
            else if (Input.GetKeyDown(KeyCode.Keypad2))
            {
                SetState(State.HorizontallyShown);
            }
        }

        static public void MouseOnlyForPhone(bool preventClicks)
        {
            // When true, the Outside image takes pointer raycasts and catches clicks that reach
            // it; when false, they pass through it.
            Instance.FocusImage.raycastTarget = preventClicks;
        }

        static public void QuitOnClick(bool quitOnClick)
        {
            // With false, a click on Outside no longer triggers OnHomeButton.
            Instance.Outside.interactable = quitOnClick;
        }

        static public bool IsHome
        {
            get
            {
                return Instance.CurrentScreen == typeof(HomeScreen);
            }
        }

        static public bool IsHidden
        {
            get
            {
                return Instance.CurrentScreen == null;
            }
        }

        /// <summary>
        /// Writes the state integer the animator plays; CurrentState reads the same parameter back.
        /// </summary>
        static public void SetState(State state)
        {
            Instance.Animator.SetInteger("State", (int)state);
        }

        Dictionary<Type, AScreen> Screens;
        /// <summary>
        /// Null means the phone is hidden.
        /// </summary>
        Type CurrentScreen = null;
        static public void ShowScreen(Type screen, params string[] data)
        {
            // The home screen's Hide is never called here, so its Shown flag stays set while an
            // app is open and after the phone hides.
            if (Instance.CurrentScreen != null && Instance.CurrentScreen != typeof(HomeScreen))
            {
                Instance.Screens[Instance.CurrentScreen].Hide();
            }
            if (screen == typeof(HomeScreen))
            {
                Instance.Screens[typeof(HomeScreen)].Show(data);
            }
            else if (screen == null)
            {
                // Hiding only changes the phone state; a non-home screen was already hidden above.
                SetState(State.Hidden);
            }
            else
            {
                // Show sets the orientation state; a type that is not among the child screens
                // throws KeyNotFoundException.
                Instance.Screens[screen].Show(data);
            }
            Instance.CurrentScreen = screen;
        }
        void OnHomeButton()
        {
            if (OnRing != null)
            {
                // The ring action is cleared before it runs, so it fires once. If it changed the
                // screen, this press is used up and the navigation below is skipped.
                var currentScreen = CurrentScreen;
                var onRing = OnRing;
                OnRing = null;
                onRing();
                if (currentScreen != CurrentScreen)
                {
                    return;
                }
            }
            // For example, with Library open a press goes to home, and a second press hides the
            // phone and runs the hide callback once.
            if (CurrentScreen == typeof(HomeScreen))
            {
                ShowScreen(null);
                if (OnHideCallback != null)
                {
                    OnHideCallback();
                    OnHideCallback = null;
                }
            }
            else
            {
                ShowScreen(typeof(HomeScreen)); //Capture back button
            }
        }
        static public void ShowBlueHomeButton()
        {
            Instance.BlueHomeButton.gameObject.SetActive(true);
        }

        static public void HideBlueHomeButton()
        {
            Instance.BlueHomeButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Only one ring is held at a time, and a new call replaces the previous action. The stored
        /// action stops the ringing and then runs the callback, which may ring again.
        /// </summary>
        static public void Ring(Action callback, string notification = null)
        {
            // Starts the ringing animation on the blue home button; the action waits for the next
            // home-button press.
            Instance.BlueHomeButtonAnimator.SetBool("Ring", true);
            Instance.OnRing = () =>
            {
                Instance.StopRinging();
                callback();
            };
        }
        void StopRinging()
        {
            BlueHomeButtonAnimator.SetBool("Ring", false);
            if (OnRing != null)
            {
                OnRing();
                OnRing = null;
            }
        }
        /// <summary>
        /// Replaces any earlier callback; OnHomeButton clears it after it runs.
        /// </summary>
        static public void OnHide(Action callback)
        {
            Instance.OnHideCallback = callback;
        }

        private void Resume()
        {
        }

        static public void Clean()
        {
            // Both actions are cleared before StopRinging, so it only stops the animation and no
            // stored ring action runs.
            Instance.OnHideCallback = null;
            Instance.OnRing = null;
            ShowScreen(null);
            Instance.StopRinging();
        }
    }
}
