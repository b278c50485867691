/*
 * Keeps a single session header on the 720p canvas and exposes static calls that all go through
 * that one instance to set the title, show or clear an indication banner, bind the log-out button
 * and stop the session timer. Most static setters call Init first, so the header is built from its
 * Resources prefab on first use. HideForDemo and ShowForDemo do not call Init, so another call
 * must have built it before them. The notification and session-end handlers pass their text to the
 * notification manager and, from its callback, to a Proposal dialog.
 */
using System;
using System.Collections;
using Veldador.Modele;
using IXMETEC.Audio;
using IXMETEC.Module;
using static IXMETEC.Module.Notification;
using IXMETEC.Tools;
using IXMETEC.UI.Toaster;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace IXMETEC.UI
{
    public class SessionMenu : MonoBehaviour
    {
        [SerializeField] private Button Disconection;
        [SerializeField] private Timer SessionTimer;
        [SerializeField] private TMPro.TextMeshProUGUI Title;
        [SerializeField] private GameObject MESIndicationZone;
        [SerializeField] private TMPro.TextMeshProUGUI MESIndication;
        private Animator MESIndicationAnimator;
        /// <summary>
        /// Static, and loaded once by Init together with the instance.
        /// </summary>
        static private Sprite SessionTimerEndingSprite;

        private RectTransform m_Layout;
        /// <summary>
        /// Set only by Init, after Instantiate has returned.
        /// </summary>
        static SessionMenu Instance;

        void Awake()
        {
            // During the first copy's Awake, Init has not yet stored Instance, so that copy
            // survives; any copy created after Instance is set is destroyed here.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            m_Layout = GetComponent<RectTransform>();
            MESIndicationAnimator = MESIndicationZone.GetComponent<Animator>();
        }

        static public void Init()
        {
            if (Instance != null)
            {
                return;
            }

            // The prefab is placed on the shared 720p canvas at the session menu's sort order.
            Instance = Canvas720p.Instantiate(Resources.Load<GameObject>("Prefabs/UI/SessionMenu/SessionMenu"), Parameters.UISortOrder.SessionMenu).GetComponent<SessionMenu>();
            SessionTimerEndingSprite = Resources.Load<Sprite>("Images/UI/SessionMenu/icon-drapeau");
        }

        static public void SetMESIndication(string text)
        {
            Init();
            Instance.MESIndication.text = Utilities.NormalizeString(text);

            // The test runs on the normalized text, so it checks the string that would actually be
            // displayed, and a result of "" clears the banner.
            if (Instance.MESIndication.text == "")
            {
                ClearMESIndication();
                return;
            }

            Instance.MESIndicationZone.SetActive(true);
            // Lays out the new text now and again one frame later, then plays the banner's show
            // animation.
            Instance.StartCoroutine(Instance.Rebuild());

            Instance.MESIndicationAnimator.SetBool("Active", true);
        }

        static public void ClearMESIndication()
        {
            Init();
            Instance.MESIndication.text = "";
            // The rebuild coroutine runs on the menu object, not on the banner zone, so
            // deactivating the zone on the next line does not stop it.
            Instance.MESIndicationAnimator.SetBool("Active", false);
            Instance.StartCoroutine(Instance.Rebuild());
            Instance.MESIndicationZone.SetActive(false);
        }

        static public void SetTitle(string title)
        {
            Init();
            // The title is written into the timer's text component, and the separate Title text is
            // blanked.
            Instance.SessionTimer.GetComponent<TMPro.TextMeshProUGUI>().text = title;

            Instance.Title.text = "";
            LayoutRebuilder.ForceRebuildLayoutImmediate(Instance.m_Layout);
        }

        static public void SetSequenceTitle(string title)
        {
            Init();
            // Same as SetTitle, except that the separate Title text is left as it is.
            Instance.SessionTimer.GetComponent<TMPro.TextMeshProUGUI>().text = title;
            LayoutRebuilder.ForceRebuildLayoutImmediate(Instance.m_Layout);
        }

        static public void SetLogOutAction(UnityAction action)
        {
            Init();
            // Clearing first keeps at most one script-added log-out action; listeners saved in the
            // Inspector are not removed by RemoveAllListeners.
            Instance.Disconection.onClick.RemoveAllListeners();
            Instance.Disconection.onClick.AddListener(action);
        }

        static public void SetSessionTimers(SessionFormat session)
        {
            Init();
            Instance.SessionTimerStart(session);
        }

        /// <summary>
        /// Inside, Destroy with one argument resolves to UnityEngine.Object.Destroy. Instance is
        /// not reset, but it compares equal to null once Unity has destroyed the object, which lets
        /// Init build a new one.
        /// </summary>
        static public void Destroy()
        {
            if (Instance != null)
            {
                Destroy(Instance.gameObject);
            }
        }

        /// <summary>
        /// Requires Instance to exist already, since Init is not called here.
        /// </summary>
        static public void HideForDemo()
        {
            Instance.gameObject.SetActive(false);
        }

        static public void ShowForDemo()
        {
            Instance.gameObject.SetActive(true);
        }

        void SessionTimerStart(SessionFormat session)
        {
        }

        /// <summary>
        /// Plays the message sound. If notification text is present, it shows the notification and
        /// passes the dialog step as its callback; otherwise it runs the dialog step at once.
        /// </summary>
        void Notify(SessionTimerMessageFormat message)
        {
            if (message == null)
                return;

            SoundManager.PlaySound("SESSION-MESSAGE");

            Action end = () =>
            {
                // A blank message skips the dialog, so only the sound and the notification, if
                // any, remain.
                if (string.IsNullOrWhiteSpace(message.message))
                    return;

                Proposal.Display("", message.message, new[] { "J'ai compris" }, new[] { new Action<Proposal>(p => { p.Hide(); }) });
            };

            if (!string.IsNullOrWhiteSpace(message.notification))
                NotificationManager.Instance.CreateNotification(NotificationType.MESSAGE, message.notification, end);
            else
                end();
        }

        /// <summary>
        /// Resets the timer label, then offers a two-button dialog through the notification
        /// callback, but only when the ending message has notification text.
        /// </summary>
        void SessionTimerEnd(SessionFormat session)
        {
            SessionTimer.GetComponent<TMPro.TextMeshProUGUI>().text = "Session libre";

            if (string.IsNullOrWhiteSpace(session.ending_message.notification))
                return;

            NotificationManager.Instance.CreateNotification(NotificationType.MESSAGE, session.ending_message.notification, () =>
            {
                Proposal.Display("", session.ending_message.message, new[] { "Continuer à réviser", "Se déconnecter" }, new[]
                {
                    new Action<Proposal>(p => { p.Hide(); }),
                    new Action<Proposal>(p => { p.Hide(); })
                });
            });
        }

        /// <summary>
        /// Does nothing when the header has never been built. Cancel ends the timer without running
        /// its end callbacks.
        /// </summary>
        static public void SessionTimerStop()
        {
            if (Instance == null)
                return;

            Instance.SessionTimer.Cancel();
            Instance.SessionTimer.GetComponent<TMPro.TextMeshProUGUI>().text = "Session libre";
        }

        /// <summary>
        /// A second layout pass after one frame lets sizes that change once the new text is
        /// rendered be picked up.
        /// </summary>
        IEnumerator Rebuild()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
            yield return 0;
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_Layout);
        }

        /// <summary>
        /// The timer is stopped first because SessionTimerStop returns early without an instance.
        /// The two calls after it go through Init, so Reset builds the header if it is missing.
        /// </summary>
        public static void Reset()
        {
            SessionTimerStop();
            ClearMESIndication();
            SetTitle("");
        }
    }
}
