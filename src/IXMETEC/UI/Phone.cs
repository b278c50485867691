/*
 * Runs the single in-game phone canvas, a persistent singleton that switches between a home screen
 * and sub-screens and animates in and out through the Animator bools "Show" and "Rotate". Screen
 * changes go through showScreen, which opens the phone if needed, remembers the previous screen,
 * hides the active sub-screen and turns on the requested one. ReturnToHome and clicks outside the
 * phone first check StayOnCurrentScreen, so a screen such as a voice message can hold the phone.
 * The static OnShow, OnReturn and OnClose events let other code react, and OnClose handlers may
 * switch screens during Hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Veldador.Map;
using Veldador.Modele;
using Veldador.Screens;
using Veldador.Tools;
using Veldador.UI;
using Veldador.Web;
using RSG;
using UnityEngine;
using UnityEngine.UI;
using IXMETEC.Media;

namespace IXMETEC.UI
{
    /// <summary>
    /// Manager du téléphone permettant l'utilisation des fonctions suivantes :
    /// Appeler un personnage avec :
    /// - un appel vidéo -> url car n'est plus stocké dans un buffer
    /// - un appel vocal -> stocké par un buffer
    /// Afficher un message texte
    /// </summary>
    public class Phone : MonoBehaviour, Module.IModule
    {
        #region Private Variables
        /// <summary>
        /// Set by the first Awake; any later copy destroys itself.
        /// </summary>
        static private Phone _instance;
        
        public Animator animator;

        [Header("Phone displays")]
        public RectTransform  phoneScreen;
        public PhoneMessage   phoneMessageScreen;
        public VisioMessage visioMessageScreen;
        CanvasGroup visioMessageCanvasGroup;

        public enum PhoneScreen
        {
            MAIN,
            VOICEMESSAGE,
            VISIO,
            CAMERA,
            TEXTMESSAGE,
            SETTINGS,
            CLOSED,
            SMS
        }
        /// <summary>
        /// CLOSED also marks the hidden state: isShow is false whenever currentScreen is CLOSED.
        /// </summary>
        public PhoneScreen currentScreen = PhoneScreen.CLOSED;
        /// <summary>
        /// Holds the screen shown before the last switch while open. Show resets it to CLOSED, and
        /// ShowPrecedentScreen returns to it.
        /// </summary>
        public PhoneScreen pastScreen = PhoneScreen.CLOSED;
        public delegate void PhoneAction();
        public static event PhoneAction OnClose;
        public static event PhoneAction OnReturn;
        public static event PhoneAction OnShow;
        public SMSPhone SMSScreen ;
        [SerializeField] GameObject SettingScreen = null;
        public CameraScreen phoneCameraScreen;

        [SerializeField] Button Outside = null;
        Image OutsideImage = null;


        Button ReturnToHomeButton = null;
        CanvasGroup phoneCanvasGroup = null;


        /// <summary>
        /// ReturnToHome and the outside-click handler return early while Done() is false. Callers
        /// add conditions through StayOnCurrentScreenUntil.
        /// </summary>
        private Predicats StayOnCurrentScreen = new Predicats();
        #endregion

        #region Public Variables
        public static Phone Instance { get { return _instance; } }
        public bool isRotated = false;
        //variables pour le traitement de la vidéo de la visio
        IXMETEC.Media.CYOPPlayer cyopPlayer;

        #endregion

        #region Accessors
        public bool isHome { get { return (currentScreen == PhoneScreen.MAIN) ? true : false; } }
        public bool isShow { get { return (gameObject.activeSelf && (currentScreen != PhoneScreen.CLOSED)) ? true : false; } }
        
        #endregion
                
        #region Unity Events
        static public void Initialize()
        {
            // Loads the phone prefab from Resources; its Awake then registers the singleton.
            GameObject.Instantiate(Resources.Load<GameObject>("UI/Phone/Canvas_Phone"));
        }

        void Awake()
        {
            if (_instance != null) {
	            Destroy(gameObject);
	            return;
            } 

            // Takes its sorting order from Parameters.UISortOrder.Phone, which sets where the
            // phone draws among UI canvases.
            GetComponent<Canvas>().sortingOrder = Parameters.UISortOrder.Phone;
            _instance = this;
            
        }


        public void Start()
        {
	        // Kept across scene loads so that the singleton outlives scene changes.
	        DontDestroyOnLoad(gameObject);
	        ReturnToHomeButton = transform.Find("Phone/BottomButton").GetComponent<Button>();
	        // Runs while currentScreen is still CLOSED. isHome is therefore false, so ReturnToHome
	        // goes through HideAllButMain, which activates the home object and leaves
	        // currentScreen CLOSED.
	        ReturnToHome();
	        phoneCanvasGroup   = GetComponent<CanvasGroup>();
	        // The video message plays on the video message screen's own player.
	        cyopPlayer = visioMessageScreen.GetComponent<IXMETEC.Media.CYOPPlayer>();

	        Outside.onClick.AddListener(
                delegate
                {
                    // Outside clicks close the phone only when the stay conditions are met and
                    // neither a video call nor the camera screen is up.
                    if( !StayOnCurrentScreen.Done() ) return ;

                    if (!Veldador.UI.VisioCall.IsActive && !phoneCameraScreen.gameObject.activeSelf)
                        Hide();
                }
            );

            OutsideImage = Outside.GetComponent<Image>();
	        // Starts hidden, unrotated and with raycasts off, whatever the Animator's defaults
	        // are.
	        animator.SetBool("Show", false);
	        animator.SetBool("Rotate", false);
	        phoneCanvasGroup.blocksRaycasts = false;
        }
        #endregion

        #region Public Methods
        public void ReturnToHome()
        {
            if( !StayOnCurrentScreen.Done() ) return ;

            // An active video call pins the phone, so the return button does nothing on that
            // screen.
            if (currentScreen == PhoneScreen.VISIO)
	            return;

            if (isRotated)
	        RotatePhone(false);
            
            // From a sub-screen, the button goes home and raises OnReturn; from home, it closes
            // the phone.
            if (!isHome)
            {
				HideAllButMain();
				if (OnReturn != null)
					OnReturn();
            }
            else
            {
				Hide();
            }
        }

        /// <summary>
        /// Only the first active sub-screen in this order is hidden, because the branches are
        /// chained with else.
        /// </summary>
        private void HideAllButMain()
        {
            if (phoneMessageScreen.gameObject.activeSelf)
	            phoneMessageScreen.gameObject.SetActive(false);

            else if (VisioCall.IsActive)
                VisioCall.Hide();

            else if (SMSScreen.gameObject.activeSelf)
	            SMSScreen.gameObject.SetActive(false);

            else if (phoneCameraScreen.gameObject.activeSelf)
            {
	            // Showing the camera turns off outside-click raycasts; this branch restores them.
	            OutsideImage.raycastTarget = true;
                phoneCameraScreen.Hide();
                phoneCameraScreen.gameObject.SetActive(false);
            }

            else if(SettingScreen.activeSelf)
            {
	            SettingScreen.SetActive(false);
            }

            phoneScreen.gameObject.SetActive(true);

            // Stays CLOSED while the phone is closed, so the home object can be active while the
            // phone still counts as hidden.
            if( currentScreen != PhoneScreen.CLOSED )
                currentScreen = PhoneScreen.MAIN;
        }

        /**
	 * Méthodes appelées par les boutons qui ouvrent une fenêtre de l'UI
	 */
        public void OnBiblioClick()
        {
            Log.Send(Log.LogTypeEnum.OpenLibrary, null);
            IXMETEC.Module.Library.Show();
            Hide();
        }


        public void OnSettingsClick()
        {
            showScreen(PhoneScreen.SETTINGS);
        }


        public void OnMapClick()
        {
            Hide();
            MapSelector.Toggle();
        }


        public void OnCameraClick()
        {
            ShowCamera();
        }


        public void OnTchatClick()
        {
            Hide();
            // Closes the phone before showing a two-button proposal. Confirm opens ZalvatroLink;
            // Cancel reopens the phone at home.
            Toaster.Proposal.Display(
                "Redirection vers le Calendrier des séquences", 
                "Souhaitez-vous être redirigé vers le Calendrier des séquences ?",
                new []{ "Confirmer", "Annuler" }, 
                new Action<Toaster.Proposal>[]
                {
                    p =>
                    {
                        ZalvatroLink.OpenZalvatro();
                        p.Hide();
                    },
                    p =>
                    {
                        Show();
                        p.Hide();
                    }
                },
                4);
        }


        public void OnProgressionClick()
        {
            ShowProgressionScreen(false);
        }

        public void ShowProgressionScreen(bool edl = false)
        {
            ProgressionScreen.Show();
            // Closes the phone after opening the progression screen, but only if the phone was
            // open.
            if( isShow ) Hide() ;
        }

        public void ShowParams()
        {
            showScreen(PhoneScreen.SETTINGS);
            if (isRotated)
                RotatePhone(false);
        }
        #endregion

        #region Public methods for Yarn
        public void ShowPrecedentScreen() 
        {
            // Unsubscribes itself so that, once added to OnClose, it fires only once.
            OnClose -= ShowPrecedentScreen;
            showScreen(pastScreen);
            // Returning to the video screen also restarts the video message through
            // ResumeVisioMessage.
            if (currentScreen == PhoneScreen.VISIO)
                ResumeVisioMessage();
        }
        /**
     * Méthodes appelées par Yarn
     */
        public IXMETEC.Media.CYOPPlayer GetVisioCYOP() 
        {
	        return null;
        }

        public RSG.Promise PlayVisioCall(string url)
        {
            // Switches the phone to the call view before VisioCall starts playing; the returned
            // promise comes from VisioCall.
            showScreen(PhoneScreen.VISIO);
            return VisioCall.Play(url);
        }

        public RSG.Promise<int> DisplayButtonsVisioCall(string[] labels)
        {
            showScreen(Phone.PhoneScreen.VISIO);
            return VisioCall.DisplayButtons(labels);
        }

        public void ShowVisioMessage(string uri = null, String json = null)
        {
            showScreen(PhoneScreen.VISIO);
            visioMessageScreen.Play(uri, json);
        }

        // Repasse à l'affiche du message visio
        public void ResumeVisioMessage()
        {
            showScreen(PhoneScreen.VISIO);
            if (OnClose != null)
                OnClose -= ResumeVisioMessage;
            // Re-prepares the player that Start took from visioMessageScreen.
            StartCoroutine(cyopPlayer.RePrepare());
        }
        #endregion

        #region public other methods
        public void StopVideoMessage()
        {
            Debug.LogError("[Phone] Do not call StopVideoMessage") ;

            cyopPlayer.Stop();
            Hide();
        }

        public void ShowMessageScreen(string title, string job, string avatarUrl, string audioUrl)
        {
            showScreen(PhoneScreen.VOICEMESSAGE);
            phoneMessageScreen.Play(title, job, avatarUrl, audioUrl);
        }

        public void ShowSMS(string name, string job, string avatarUrl, string message)
        {
            SMSScreen.Display(name, job, avatarUrl, message);
            showScreen(PhoneScreen.SMS);
        }

        public void ShowCamera()
        {
            showScreen(PhoneScreen.CAMERA);
			if (!isRotated)
				RotatePhone(true);
        }

        /// <summary>
        /// Does nothing when already on the requested screen, so repeated calls do not overwrite
        /// pastScreen. When the phone is closed, Show opens it on this screen and clears
        /// pastScreen. When it is open, the current screen becomes pastScreen.
        /// </summary>
        private void showScreen(PhoneScreen screen)
        {
            if (currentScreen == screen)
                return ;

            if (!isShow)
            {
                Show(screen) ;
            }
            else
            {
                pastScreen = currentScreen;
            }

            // Hides the prior sub-screen and reactivates the home object. The switch below turns
            // the home object off again for any sub-screen.
            HideAllButMain();

            currentScreen = screen;

            // RAZ de l'affichage
            switch (screen)
            {
                case PhoneScreen.MAIN:
                case PhoneScreen.CLOSED:
                    break;

                default:
                    phoneScreen.gameObject.SetActive(false);
                    break;
            }

            // TEXTMESSAGE has no view of its own, so after the home object is turned off nothing
            // is shown.
            switch (screen) 
            {
	            case PhoneScreen.MAIN:
		            phoneScreen.gameObject.SetActive(true);
		            break;

	            case PhoneScreen.VOICEMESSAGE:
		            phoneMessageScreen.gameObject.SetActive(true);
		            break;

	            case PhoneScreen.VISIO:
		            VisioCall.Show();
		            break;

	            case PhoneScreen.CAMERA:
		            // Blocks outside clicks while the camera is shown; HideAllButMain turns them
		            // back on.
		            OutsideImage.raycastTarget = false;
		            phoneCameraScreen.Show();
		            break;
	            
                case PhoneScreen.SMS:
		            SMSScreen.gameObject.SetActive(true);
		            break;

                case PhoneScreen.SETTINGS:
                    SettingScreen.SetActive(true);
                    break;

                case PhoneScreen.TEXTMESSAGE:
                case PhoneScreen.CLOSED:
                    break;
            }

        }

        /**
        * Booléen servant à l'animateur pour savoir si il doit tourner le téléphone pour l'impression ou revenir à l'envers
        */
        private void RotatePhone(bool rotate)
        {
            isRotated = rotate;
            animator.SetBool("Rotate", rotate);
        }
        
        public static void StayOnCurrentScreenUntil( Func<bool> predicat )
        {
            // Ignored until the phone exists, so conditions registered before then are lost.
            if( Instance == null ) 
                return ;

            Instance.StayOnCurrentScreen.AddPredicat(predicat);
        }
        
        public void Show(PhoneScreen screen = PhoneScreen.MAIN)
        {
            // Also runs when the phone counts as shown but the animator's Show flag is off, which
            // happens after an OnClose handler switched screens during Hide.
            if (!isShow || !animator.GetBool("Show"))
            {
                phoneCanvasGroup.blocksRaycasts = true;
                currentScreen = screen;
                pastScreen = PhoneScreen.CLOSED;

                if (!gameObject.activeSelf)
                    gameObject.SetActive(true);

                if (null != OnShow)
                    OnShow();

                // Enables outside clicks half a second after opening.
                StartCoroutine(WaitShowing()) ;

                animator.SetBool("Show", true);

                // Gives lb_Bird a condition that stays true while the phone is shown.
                lb_Bird.TakeFocusOnSounds( () => isShow );
            }
        }

        IEnumerator WaitShowing()
        {
	        yield return new WaitForSeconds(.5f);
	        OutsideImage.raycastTarget = true;
        }

        public void Hide()
        {
            if (isShow) 
            {
                phoneCanvasGroup.blocksRaycasts = false;
                // Captured before OnClose is raised. If a handler switches to another screen, as
                // ShowPrecedentScreen and ResumeVisioMessage do, the phone is not driven to
                // CLOSED.
                PhoneScreen screenBeforeClose = currentScreen;
                RotatePhone(false);
                if (null != OnClose)
                    OnClose();
                if (screenBeforeClose == currentScreen)
                {
                    showScreen(PhoneScreen.CLOSED);
                    OutsideImage.raycastTarget = false ;
                    animator.SetBool("Show", false);
                }
                else if (currentScreen == PhoneScreen.CLOSED) {
                    OutsideImage.raycastTarget = false ;
                }
                animator.SetBool("Show", false);
            }
        }

        public void Toggle()
        {
            // Also checks the animator flag, so a phone left on a screen by an OnClose handler
            // still toggles to hidden.
            if (animator.GetBool("Show") || isShow)
                Hide();
            else
                Show();
        }

        public void Clear() 
        {
	        // Drops every OnClose subscriber before hiding, so no handler can switch screens
	        // during this close.
	        OnClose = null;
	        Hide();
	        if (Minimap.Instance)
		        Minimap.Instance.StopRinging();
        }
        #endregion
    }
}
