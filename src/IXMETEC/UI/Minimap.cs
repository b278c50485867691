/*
 * Keeps a singleton minimap overlay that carries the phone and alert buttons: the first instance
 * claims the static slot in Awake, and later instances destroy themselves. Static Show, Hide and
 * UpdateNotifCount let other code drive it without holding a reference. MakePhoneRing starts the
 * ring animation and rebinds the phone button so that one click runs the caller's listener and
 * StopRinging. Freeze detaches the player's minimap cursor and pins its horizontal position each
 * frame until Unfreeze reattaches it.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Veldador.Map;
using Veldador.Player;
using TMPro;
using IXMETEC.Module;
using IXMETEC.Tools.Signal;
using IXMETEC.Tools;
using static IXMETEC.Parameters;
using System;

namespace IXMETEC.UI {
/// <summary>
/// Display the minimap on the canvas
/// </summary>
public class Minimap : MonoBehaviour
{
    /// <summary>
    /// Set by the first minimap to wake and cleared in OnDestroy.
    /// </summary>
    static Minimap _instance;
    
    [SerializeField]
    private GameObject m_MinimapView;
    // Phone information
    [Header("Phone")]
    [SerializeField]
    private RectTransform m_PhoneIconRect;
    [SerializeField]
    private Button clickPhoneButton;
    [SerializeField]
    private Animator phoneController;
    // Notification information
    [Header("Alert")]
    [SerializeField]
    private RectTransform m_AlertIconRect;
    [SerializeField] private Image alertFillImage;
    [SerializeField] private RectTransform alertCountImage;
    [SerializeField] public  TextMeshProUGUI alertCountText;
    [SerializeField]
    private RectTransform clearButton;
    public Color defaultColor;
    public Color hasNotifColor;
    // The clear/expend button for the notification center
    private bool clearActive = false;
    
    public static Minimap Instance
    {
        get { return _instance; }
    }
    public static bool isShow
    {
        get 
        {
            // False when no minimap exists, as well as when the view is inactive.
            return Instance != null && Instance.m_MinimapView.activeSelf;
        }
    }
    private Vector3 point_position;
    private bool isFreezed = false;
    private Transform minimapCursor;
    CanvasGroup m_CanvasGroup;
    void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            // Returning here keeps the duplicate from overwriting the live instance.
            return;
        }
        Canvas canvas = GetComponent<Canvas>();
        m_CanvasGroup = GetComponent<CanvasGroup>();
        if (canvas != null)
        {
            canvas.sortingOrder = UISortOrder.Minimap;
        }
        clearActive = false;

        _instance = this;
    }

    public Phone phoneInstance;
    public void Start () 
    {
        phoneInstance = Phone.Instance;
        // The count badge and the clear button start hidden until a notification arrives or the
        // list is opened.
        alertCountImage.gameObject.SetActive(false);
        clearButton.gameObject.SetActive(false);
    }
    public static void Initialize()
    {
        if (_instance == null)
        {
            // The new object registers itself as the instance in its own Awake.
            Instantiate(Resources.Load<GameObject>("UI/Minimap"));
        }
    }
    public void Freeze()
    {
        minimapCursor = VeldadorPlayer.Instance.MinimapCursor;
        // Unparenting stops the cursor from following the player; Update then holds it at the
        // player's x and z recorded here, at the cursor's own height.
        minimapCursor.transform.parent = null;
        minimapCursor.transform.rotation = Quaternion.identity;
        point_position = new Vector3(VeldadorPlayer.Instance.transform.position.x, minimapCursor.transform.position.y, VeldadorPlayer.Instance.transform.position.z);
        isFreezed = true;
    }

    /// <summary>
    /// Must follow Freeze, since minimapCursor is only assigned there. The cursor is reparented to the
    /// player and faces opposite the player's forward.
    /// </summary>
    public void Unfreeze()
    {
        minimapCursor.transform.parent = VeldadorPlayer.Instance.transform;
        minimapCursor.transform.forward = - VeldadorPlayer.Instance.transform.forward;
        // The cursor's current world height is reused as its local height under the player.
        minimapCursor.transform.localPosition = new Vector3(0, minimapCursor.transform.position.y, 0);
        isFreezed = false;
    }

    public void Update()
    {
        if (isFreezed)
        {
            // Only x and z are pinned, so the cursor's height can still change.
            minimapCursor.transform.position = new Vector3(point_position.x, minimapCursor.transform.position.y, point_position.z);
        }
    }

    public void SelfShow()
    {
        m_MinimapView.SetActive(true);
    }
    public void SelfHide()
    {
        m_MinimapView.SetActive(false);
    }
    public static void Show()
    {
        // Does nothing when no minimap exists.
        Instance?.SelfShow();
    }
    
    /// <summary>
    /// Hide the minimap
    /// </summary>
    public static void Hide()
    {
        TaggedLog.Log(TaggedLog.LogTag.Test,$"Minimap Hide");
        Instance?.SelfHide();
    }

    public void ClickPhone()
    {
        Phone.Instance.Toggle();
    }
    public void ClickAlert()
    {
        // clearActive tracks whether the notification list is open, so each click alternates
        // between showing and hiding it with the clear button.
        if (clearActive == false)
        {
            NotificationManager.Instance.ShowNotifList();
            clearButton.gameObject.SetActive(true);
            clearActive = true;
        }
        else
        {
            NotificationManager.Instance.HideNotifList();
            clearButton.gameObject.SetActive(false);
            clearActive = false;
        }
    }

    public void ClearNotifications()
    {
        // Clear Notification Content -means- Close Panels
        NotificationManager.Instance.Clear();
        // Panels are closed, hide Clear Button
        clearButton.gameObject.SetActive(false);
        // Reset so the next alert click opens the list again.
        clearActive = false;
    }

    public void MakePhoneRing(Action listener, string notif_text = null, Notification.NotificationType type = Notification.NotificationType.VISIO)
    {
        phoneController.SetBool("Ring", true);
        if (!string.IsNullOrWhiteSpace(notif_text))
        {
            // Clicking the notification clicks the phone button, so both routes run the same
            // listener.
            NotificationManager.Instance.CreateNotification(type, notif_text, delegate() {
                // If clicked on the notif, click the phone
                clickPhoneButton.onClick.Invoke();
            });
        }
        // Any earlier runtime listener is dropped, so only the latest call's listener runs.
        clickPhoneButton.onClick.RemoveAllListeners();
        clickPhoneButton.onClick.AddListener(delegate() {
            listener();
            StopRinging();
        });
    }

    /// <summary>
    /// Uses _instance without a null check, so a minimap must exist; a count of zero or less resets
    /// the alert color and hides the badge.
    /// </summary>
    public static void UpdateNotifCount(int count)
    {
        // Case none notif
        if (count <= 0)
        {
            _instance.alertCountImage.gameObject.SetActive(false);
            _instance.alertFillImage.color = _instance.defaultColor;
        }
        // Case at least one notif
        else
        {
            _instance.alertCountImage.gameObject.SetActive(true);
            _instance.alertFillImage.color = _instance.hasNotifColor;
            _instance.alertCountText.text = count.ToString();
        }
    }

    public void StopRinging()
    {
        phoneController.SetBool("Ring", false);
        // Removes the listener so a later click no longer calls the ring callback.
        clickPhoneButton.onClick.RemoveAllListeners();
    }

    public static void SetTitle(string title)
    {
    }

    public static void ClearTitle()
    {
    }

    public void ShowMap()
    {
        // Delegates to MapSelector, which toggles the map.
        MapSelector.Toggle();
    }
    
    private void OnDestroy()
    {
        // After this, Show and Hide do nothing until a new minimap wakes. A duplicate leaves the
        // live minimap in place.
        if (_instance == this)
            _instance = null;
    }
    
}
}
