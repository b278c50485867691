/*
 * Runs a single persistent notification overlay. It clones Notification cards from an inactive
 * template into a scroll view, counts the unresolved ones and reports that count to the minimap,
 * and shows or hides the whole list. Each new card shows the list and sets it to hide ten seconds
 * later; hovering over the panel cancels that timer and leaving it starts the timer again. Cards
 * call back into ResolveOne, RemoveFromList and ScrollDown through Instance, so Instance must be
 * set before any card is created.
 */
using System;
using System.Collections.Generic;
using IXMETEC.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IXMETEC.Module
{
    public class NotificationManager : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Set by the first manager to wake; later copies destroy themselves, so Instance keeps
        /// pointing at the first one.
        /// </summary>
        static NotificationManager _instance;
        public static NotificationManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public Color ColorSuccess;
        public Color ColorMessage;
        public Color ColorPhoto;
        public Color ColorLibrary;
        public Color ColorVideoExpert;

        public Sprite IconSuccess;
        public Sprite IconMessage;
        public Sprite IconPhoto;
        public Sprite IconLibrary;
        public Sprite IconVideoExpert;

        public CanvasGroup rootCanvasGroup;
        public RectTransform NotifTemplate;

        public List<Notification> NotificationsList;
        public ScrollRect scrollView;
        public RectTransform contentRect;
        public int unresolvedNotifCount;


        public static void Initialize()
        {
            // Loads the manager prefab from Resources; the prefab's Awake then sets up the
            // singleton.
            Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Modules/Notifications/NotificationManager"));
        }
        void Awake()
        {
            if (_instance != null)
            {
                Destroy(base.gameObject);
                return;
            }
            gameObject.GetComponent<Canvas>().sortingOrder = Parameters.UISortOrder.Notification;
            rootCanvasGroup = gameObject.GetComponent<CanvasGroup>();
            DontDestroyOnLoad(gameObject);
            // Expects the ScrollRect on the first child of this object.
            scrollView = transform.GetChild(0).GetComponent<ScrollRect>();
            _instance = this;
        }
        void Start()
        {
            // The list exists only from Start on; ShowNotifList checks for both null and empty.
            NotificationsList = new List<Notification>();
            // The template is hidden so it never shows as a card; each clone is activated in
            // _createNotif.
            NotifTemplate.gameObject.SetActive(false);
            HideNotifList();
        }

        public Notification CreateNotification(Notification.NotificationType type, string Text, Action action = null)
        {
            return _createNotif(type, Text, action);
        }
        public Notification CreateNotification(Notification.NotificationType type, string Text, Veldador.Modele.VeldadorMedia media)
        {
            return _createNotif(type, Text, null, media);
        }
        private Notification _createNotif(Notification.NotificationType type, string text, Action action = null, Veldador.Modele.VeldadorMedia media = null)
        {
            Notification newnotif = Instantiate<GameObject>(NotifTemplate.gameObject, contentRect.transform, false).GetComponent<Notification>();
            newnotif.gameObject.SetActive(true);
            //Call this way in case VeldadorMedia is null.. Compilateur remove the ambiguity with null object and the good overload of SetData
            if (media != null)
            {
                newnotif.SetData(type, text, media);
            }
            else
            {
                newnotif.SetData(type, text, action);
            }

            // Every new card counts as unresolved until it is hovered over, clicked while
            // collapsed, or resolved in bulk.
            unresolvedNotifCount++;
            Minimap.UpdateNotifCount(unresolvedNotifCount);


            NotificationsList.Add(newnotif);
            ShowNotifList();
            // CancelInvoke with no name drops every pending Invoke on this manager, so any earlier
            // hide timer is replaced by a new ten-second one.
            CancelInvoke();
            Invoke("HideNotifList", 10);
            return newnotif;
        }

        public void ResolveOne()
        { 
            this.unresolvedNotifCount--;
            // Clamped at zero, so a resolve after Clear has reset the count never shows a negative
            // badge.
            if (this.unresolvedNotifCount < 0)
                this.unresolvedNotifCount = 0;

            Minimap.UpdateNotifCount(unresolvedNotifCount);
        }
        public void ResolveAll(Action onDone = null)
        {
            // Only sets the flags and lowers the count; unlike Resolve on a card, the colours are
            // left unchanged.
            foreach (Notification notif in NotificationsList)
            {
                if (notif != null && !notif.Resolved)
                {
                    notif.Resolved = true;
                    ResolveOne();
                }
            }
        }
        public void ScrollDown(float delta = 0.5f)
        {
            // Lowers the vertical normalized position, which moves a ScrollRect's view toward its
            // bottom.
            scrollView.normalizedPosition = new Vector2(scrollView.normalizedPosition.x, scrollView.normalizedPosition.y - delta);
        }

        public void ScrollUp()
        {
            scrollView.normalizedPosition = new Vector2(scrollView.normalizedPosition.x, scrollView.normalizedPosition.y + 0.5f);
        }

        public void RemoveFromList(Notification notif)
        {
            NotificationsList.Remove(notif);
  
        }
        
        public void HideNotifList()
        {

            // A zero-duration tween makes the fade instant; turning off interaction and raycasts
            // lets clicks pass through the invisible panel.
            LeanTween.alphaCanvas(rootCanvasGroup, 0, 0);
            rootCanvasGroup.interactable = false;
            rootCanvasGroup.blocksRaycasts = false;
        }
        public void ShowNotifList()
        {
            // Nothing is shown while there are no cards.
            if (NotificationsList == null || NotificationsList.Count == 0)
                return;

            CancelInvoke();
            LeanTween.alphaCanvas(rootCanvasGroup, 1, 0);
            rootCanvasGroup.interactable = true;
            rootCanvasGroup.blocksRaycasts = true;

        }

        public void Clear()
        {
            // Unity's overloaded comparison makes this false once the manager is destroyed, so a
            // late call does nothing.
            if (this != null)
            {
                // Destroys every child of the content, then resets the list, the visibility and
                // the counter.
                foreach (Transform templatex in contentRect.transform)
                {
                    Destroy(templatex.gameObject);
                    NotificationsList.Clear();
                }

                HideNotifList();
                unresolvedNotifCount = 0;
                Minimap.UpdateNotifCount(0);
             
            }
        }

        private void resolveMessages(List<Notification> messageNotif, Action next)
        {
            
            if (next != null)
                next();
        } 

        private void resolveRemaining(Action onDone)
        {
           
            if (onDone != null)
                onDone();
        } 
     

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Keeps the list visible while the pointer is over it.
            CancelInvoke(); 
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Starts the ten-second hide timer again when the pointer leaves.
            Invoke("HideNotifList", 10);
        }

    }
}
