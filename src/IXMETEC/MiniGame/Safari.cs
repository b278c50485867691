/*
 * Runs a find-the-objects game over the SafariObject children of this component. A start signal,
 * or StartSafari after Init, gives each object a signal ID made of panelDefaultName plus its
 * index, listens for those signals and shows the objects' minimap icons. While it runs, Update
 * keeps the panels active only while the phone camera screen is open, unless ByTakingPhotos is
 * false. Each newly found object updates a remaining-count notification. The last one triggers
 * End, which fires the UnityEvent, the ending signals and the optional callback.
 */
using Veldador.Player;
using System;
using System.Collections;
using System.Collections.Generic;
using IXMETEC.MiniGame;
using IXMETEC.Module;
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;
using IXMETEC.UI;
using UnityEngine.UI.Extensions;
using Veldador.Modele;
using IXMETEC.Audio;

namespace IXMETEC.MiniGame
{
    public class Safari : MonoBehaviour
    {
        public List<SafariObject> safariObjectList;
        /// <summary>
        /// Signal ID to found flag; rebuilt by each Init, so progress starts over.
        /// </summary>
        public Dictionary<string, bool> safariObjects;

        //we catch a signal from the singar objects, that we send to this script, therefore we display a generic panel

        public string panelDefaultName = "Safari_panel_click_";

        [SerializeField]
        private UnityEvent m_OnEnd;

        [SerializeField]
        private bool ByTakingPhotos = true;
        [SerializeField]
        private string StartingSignal = "Start_Safari";
        [SerializeField]
        private string[] EndingSignals = new string[] { "End_Safari" };

        /// <summary>
        /// The last Awake wins; the static API acts only on that instance.
        /// </summary>
        private static Safari Instance;
        /// <summary>
        /// True while the panels are activated; ActivateAll and DeactivateAll use it to act only on
        /// a change of state.
        /// </summary>
        private bool isOnSafariMode;
        public static bool instantiated;

        public Action callback;

        Notification lastClickedNotif;

        private void Awake()
        {
            if (Instance != null)
                Debug.LogWarning("Another instance of Safari already exists");

            SignalCatcher.Create(StartingSignal, gameObject).Then(StartSafariSelf);
            Instance = this;
        }

        public static void Init(Action onEnd)
        {
            if (Instance != null)
            {
                // A null onEnd keeps any callback set earlier, and StartSafariSelf calls Init this
                // way.
                if (onEnd != null)
                    Instance.callback = onEnd;
                Instance.safariObjects = new Dictionary<string, bool>();
                Instance.gameObject.GetComponentsInChildren<SafariObject>(true, Instance.safariObjectList);
                int cpt = 0;
                foreach (SafariObject safObj in Instance.safariObjectList)
                {
                    //signal for each panel
                    //list item for each panel
                    safObj.signalID = Instance.panelDefaultName + cpt;
                    Instance.safariObjects.Add(safObj.signalID, false);
                    Instance.RegisterSignal(safObj, safObj.signalID);
                    cpt++;
                }
                instantiated = true;
            }
            else
            {
                Debug.LogError("No instance of safari found");
            }
        }

        public static void StartSafari()
        {
            // Static, so once set it affects Update on every Safari component.
            hasBegun = true;

            for (int i = 0; i < Instance.safariObjectList.Count; i++)
            {
                Instance.safariObjectList[i].ActivateMinimapIcon();
            }
            // Setting the flag first makes DeactivateAll really deactivate every panel and clear
            // the flag, so panels start hidden until Update activates them.
            Instance.isOnSafariMode = true;
            Instance.DeactivateAll();
        }

        public void StartSafariSelf()
        {
            Init(null);
            StartSafari();
        }

        static bool hasBegun = false;
        private void Update()
        {
            if (hasBegun)
            {
                // Phone.Instance is tested as a Unity object, so a destroyed phone counts as
                // absent.
                if (!ByTakingPhotos || (Phone.Instance && Phone.Instance.phoneCameraScreen.isActiveAndEnabled))
                {
                    ActivateAll();
                    return;
                }
            }
            // Reached when the safari has not begun or, in photo mode, when the camera screen is
            // not showing.
            DeactivateAll();
        }

        private void ActivateAll()
        {
            if (!isOnSafariMode)
            {
                if (safariObjectList != null)
                {
                    for (int i = 0; i < safariObjectList.Count; i++)
                    {
                        if (safariObjectList[i].currentPanel != null)
                        {
                            safariObjectList[i].currentPanel.Activate();
                        }
                    }
                    isOnSafariMode = true;
                }
            }

        }

        private void DeactivateAll()
        {
            if (isOnSafariMode)
            {
                if (safariObjectList != null)
                {
                    for (int i = 0; i < safariObjectList.Count; i++)
                    {
                        if (safariObjectList[i].currentPanel != null)
                        {
                            safariObjectList[i].currentPanel.Deactivate();
                        }
                    }
                    isOnSafariMode = false;
                }
            }
        }

        private void RegisterSignal(SafariObject sfo, string signalID)
        {
            sfo.SetSignal(signalID);

            // Each object's signal gets its own catcher on this GameObject, whose handler passes
            // that object's ID to PanelClicked.
            SignalCatcher.Create(signalID, gameObject).Then(() => { PanelClicked(signalID); });
        }

        private void PanelClicked(string signalID)
        {
            string ID = signalID.Substring(panelDefaultName.Length);
            if (safariObjects != null)
            {
                if (safariObjects.ContainsKey(signalID))
                {
                    // A repeated signal for an object already found is ignored, so it cannot count
                    // twice.
                    if (!safariObjects[signalID])
                    {
                        safariObjects[signalID] = true;

                        Notification notification = null;


                        int found = GetFoundCount();

                        Audio.SoundManager.PlaySound("PHOTO", 1f, null);
                        if (found != safariObjects.Count)
                        {
                            // Remaining objects: 5 objects with 2 found gives 3 and the plural
                            // text; exactly one left uses the singular text.
                            float count = safariObjects.Count - found;

                            string t = ByTakingPhotos ? "photographier" : "identifier";

                            if (count != 1)
                            {
                                notification = NotificationManager.Instance.CreateNotification(Notification.NotificationType.PHOTO, string.Format("Il reste {0} éléments à ", count) + t);
                            }
                            else
                            {
                                notification = NotificationManager.Instance.CreateNotification(Notification.NotificationType.PHOTO, "Il reste un élément à " + t);
                            }

                            lastClickedNotif = notification;
                        }
                        else
                        {
                            // Finding the last object ends the safari, and no remaining-count
                            // notification is made.
                            End();
                        }
                    }
                }
            }
        }

        private void End()
        {
            NotificationManager.Instance.CreateNotification(Notification.NotificationType.PHOTO, "Bravo ! Vous avez réussi le safari photo !");

            UI.Phone.Instance?.Hide();
            if (m_OnEnd != null)
                m_OnEnd.Invoke();
            // Each ending signal is sent in order, after the UnityEvent and before the callback.
            foreach (string endingSignal in EndingSignals)
                SignalManager.SendSignal(endingSignal);
            if (callback != null)
            {
                callback();
            }
        }

        private int GetFoundCount()
        {
            int count = 0;
            foreach (var item in safariObjects)
            {
                if (item.Value)
                    count++;
            }
            return count;

        }

        System.Collections.IEnumerator WaitThenKillNotif(Notification notification)
        {
            yield return new WaitForSeconds(5);
        }
    }
}
