/*
 * Shows one notification as an animated card: it takes its icon and colours from
 * NotificationManager by type, grows from a 30x30 square to full size, and collapses again five
 * seconds after opening. SetData must run after Awake, because it uses the button and rects cached
 * there, and it starts the opening animation. A click on an expanded card runs its action, or
 * plays its media for VIDEOEXPERT, and then destroys the card. A click on a collapsed card reopens
 * it. Hovering over an open card, or clicking a collapsed one, resolves it: the fill and icon
 * colours are swapped and the manager's unresolved count goes down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using Veldador.Modele;

using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IXMETEC.Module
{
    public class Notification : MonoBehaviour, IPointerEnterHandler
    {
        public enum NotificationType
        {
            SUCCESS = 0,
            MESSAGE,
            PHOTO,
            LIBRARY,
            VISIO,
            VIDEOEXPERT
        };

        public NotificationType type;
        [SerializeField] Image border;
        [SerializeField] Image icon;
        [SerializeField] Image fill;
        [SerializeField] TextMeshProUGUI textMesh;
        RectTransform textRect;
        [SerializeField] RectTransform borderRect;
        [SerializeField] CanvasGroup canvasGroup;
        public string valueText;
        Button openNotification;

        bool isOpen;
        /// <summary>
        /// Width the card grows to when it opens; the height comes from yTarget.
        /// </summary>
        float xTarget = 220;
        /// <summary>
        /// Size of the collapsed card, used both as the starting size before opening and as the
        /// target when closing.
        /// </summary>
        Vector2 closedSize = new Vector2(30, 30);

        VeldadorMedia mediaToPlay;
        float yTarget;
        RectTransform selfRect;
        /// <summary>
        /// Guards the one-time measuring and setup in NotificationOpen, so every reopening reuses
        /// the yTarget measured the first time.
        /// </summary>
        bool instantiated;
        public bool Resolved;
        public void Awake()
        {
            instantiated = false;
            // Stays invisible until NotificationOpen has measured the text and shrunk the card, so
            // the unshrunk layout is never seen.
            canvasGroup.alpha = 0;
            selfRect = GetComponent<RectTransform>();
            textRect = textMesh.GetComponent<RectTransform>();
            openNotification = gameObject.GetComponentInChildren<Button>();
            
            isOpen = false;
            Resolved = false;
        }
        public void SetData(NotificationType Ntype, string text, Action action = null)
        {
            valueText = text;
            type = Ntype;
            Audio.SoundManager.PlaySound("NOTIF");
            NewNotification(Ntype);
            openNotification.onClick.AddListener(() => { TaskOnClick(action); });
            // Set to open at once, so a click during the opening animation already takes the
            // expanded branch of TaskOnClick.
            isOpen = true;
            StartCoroutine(NotificationOpen());
        }
        public void SetData(NotificationType Ntype, string text, VeldadorMedia media) 
        {
            // With two arguments only the Action overload applies, so this runs the common setup
            // with no action and then stores the media that the click listener reads later.
            SetData(Ntype, text);
            mediaToPlay = media;
        }

        public void TaskOnClick(Action action)
        {
            if (isOpen)
            {
                if (type == NotificationType.VIDEOEXPERT)
                {
                    Veldador.VideoPedagogique.Instance.Show(mediaToPlay);
                }
                if (action != null)
                    action();
                // This is UnityEngine.Object.Destroy on the GameObject, not this class's
                // parameterless Destroy, so RemoveFromList is not called on this path.
                Destroy(this.gameObject);
            }
            else
            {
                if (!Resolved)
                    Resolve();
                StartCoroutine(NotificationOpen());
            }
        }
        public void Resolve()
        {
            // Swapping fill and icon colours is the visible mark of a resolved card; ResolveAll on
            // the manager sets Resolved without this swap.
            Color temp = fill.color;
            fill.color = icon.color;
            icon.color = temp;
            Resolved = true;
            NotificationManager.Instance.ResolveOne();
        }
        public void OpenNotification()
        {
            StartCoroutine(NotificationOpen());
        }
        public void Destroy()
        {
            // Only removes this card from the manager's list; the GameObject stays in place.
            NotificationManager.Instance.RemoveFromList(this);
        }
        IEnumerator NotificationOpen()
        {
            // Waits one frame so the text's RectTransform has a laid-out height before it is
            // measured.
            yield return null;

            if (!instantiated)
            {
                // Height is the text height plus the gap between the card and its border. For
                // example, text 60, card 100 and border 80 give 60 + (100 - 80) = 80.
                yTarget = textRect.rect.height + (selfRect.rect.height - borderRect.rect.height);
                selfRect.sizeDelta = closedSize;
                textMesh.color = new Color(1, 1, 1, 0);
                canvasGroup.alpha = 1;
                instantiated = true;
            }

            // Grows to (220, yTarget) over half a second; the 0.5 s delay makes the text fade in
            // only after the growth ends.
            LTDescr lean = LeanTween.size(selfRect, new Vector2(xTarget, yTarget), 0.5f).setEaseOutSine();
            textMesh.LeanAlphaText(1, 0.5f).setDelay(0.5f);
            bool isnull = false;

            // Loops once per frame until LeanTween no longer returns a descriptor for this tween's
            // id. Each pass rebuilds the parent layout so the other cards move with the growing
            // one, and scrolls the list down by 0.05.
            while (!isnull)
            {
                if (LeanTween.descr(lean.id) != null)
                    isnull = false;
                else
                    isnull = true;

                LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
                NotificationManager.Instance.ScrollDown(0.05f);
                yield return null;
            }

            // Schedules the collapse five seconds after the opening finishes. The card only
            // shrinks and stays in the list.
            Invoke("NotificationClose", 5);
            isOpen = true;

            yield break;
        }
        public void NotificationClose()
        {
            StartCoroutine(NotificationCloseCouroutine());
        }
        public IEnumerator NotificationCloseCouroutine()
        {

            LTDescr lean = LeanTween.size(selfRect, closedSize, 0.5f).setEaseOutSine();
            // The text fades out in 0.05 s, long before the 0.5 s shrink ends.
            textMesh.LeanAlphaText(0, 0.05f);

            bool isnull = false;

            while (!isnull)
            {
                if (LeanTween.descr(lean.id) != null)
                    isnull = false;
                else
                    isnull = true;
                LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent.GetComponent<RectTransform>());
                yield return null;
            }
            // Cleared only after the shrink completes, so a click made during closing still runs
            // the action and destroys the card.
            isOpen = false;
            yield break;
        }
        
        void NewNotification(NotificationType not)
        {
            switch (not)
            {
                case NotificationType.SUCCESS:
                    icon.sprite = NotificationManager.Instance.IconSuccess;
                    border.color = NotificationManager.Instance.ColorSuccess;
                    fill.color = NotificationManager.Instance.ColorSuccess;
                    break;

                case NotificationType.PHOTO:
                    icon.sprite = NotificationManager.Instance.IconPhoto;
                    border.color = NotificationManager.Instance.ColorPhoto;
                    fill.color = NotificationManager.Instance.ColorPhoto;
                    break;

                case NotificationType.LIBRARY:
                    icon.sprite = NotificationManager.Instance.IconLibrary;
                    border.color = NotificationManager.Instance.ColorLibrary;
                    fill.color = NotificationManager.Instance.ColorLibrary;
                    break;

                case NotificationType.VISIO:
                // VISIO shares the video-expert icon and colour.
                case NotificationType.VIDEOEXPERT:
                    icon.sprite = NotificationManager.Instance.IconVideoExpert;
                    border.color = NotificationManager.Instance.ColorVideoExpert;
                    fill.color = NotificationManager.Instance.ColorVideoExpert;
                    break;

                case NotificationType.MESSAGE:
                    icon.sprite = NotificationManager.Instance.IconMessage;
                    border.color = NotificationManager.Instance.ColorMessage;
                    fill.color = NotificationManager.Instance.ColorMessage;
                    break;
            };
            textMesh.text = valueText.ToString();

        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering only resolves a card while it is open; a collapsed card must be clicked
            // instead.
            if (isOpen && !Resolved)
            {
                Resolve();
            }
        }
    }
}
