/*
 * Keeps scene trigger zones in one static table keyed by string ID, so other code can activate,
 * deactivate or arm them by ID through TriggerManager. A Trigger registers itself in Awake and
 * hides its GameObject until it is activated; if its ID is already taken, the newcomer destroys
 * itself. SetTrigger arms a zone with enter and exit actions and a location prompt. A zone with no
 * enter action instead sends the signal ID + "_activated" when the player enters. TriggerManager
 * keeps one persistent manager per scene name, while the trigger table is shared by all of them.
 */
using System.Collections.Generic;
using IXMETEC.Tools;
using IXMETEC.UI;
using UnityEngine;

namespace IXMETEC.Module
{
    /// <summary>
    /// Zone keyed by a global ID. It starts inactive and, once activated, fires on the player's
    /// first entry and then deactivates, unless SetTrigger was told not to hide it on enter.
    /// </summary>
    public class Trigger : MonoBehaviour
    {
        /// <summary>
        /// Key into the shared trigger table; it must be unique, because a duplicate destroys
        /// itself in Awake.
        /// </summary>
        [SerializeField] string ID;
        System.Action OnEnter;
        System.Action OnExit;
        /// <summary>
        /// True only when registration in Awake succeeded, so OnDestroy never removes an entry
        /// owned by another trigger with the same ID.
        /// </summary>
        bool Registered;

        void Awake()
        {
            if (TriggerManager.Register(ID, this))
            {
                // Zones start hidden; callers show them through Activate or SetTrigger.
                Deactivate();
                Registered = true;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void SetID(string id)
        {
            // Unregister removes the old key only if it maps to this trigger or to a destroyed
            // one.
            TriggerManager.Unregister(ID, this);
            ID = id;
            TriggerManager.Register(ID, this);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void SetActionOnEnter(System.Action onEnter)
        {
            OnEnter = onEnter;
        }
        public void SetActionOnExit(System.Action onExit)
        {
            OnExit = onExit;
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        void OnTriggerEnter(Collider other)
        {
            // Only colliders tagged Player count; other objects cause nothing.
            if (other.tag != "Player") return;

            if (OnEnter != null)
            {
                OnEnter();
            }
            else
            {
                // Without an enter action, the trigger announces itself through the signal system
                // using its ID plus _activated.
                Tools.Signal.SignalManager.SendSignal(ID + "_activated");
            }

            // Without an enter action the trigger deactivates after the player entry; one set by
            // SetTrigger hides it itself when HideOnEnter asks.
            if (OnEnter == null)
                Deactivate();
        }
        void OnTriggerExit(Collider other)
        {
            if (other.tag != "Player") return;

            // Exit has no default behaviour; nothing happens unless an exit action was set.
            if (OnExit != null)
            {
                OnExit();
            }

        }

        void OnDestroy()
        {
            if (Registered)
            {
                TriggerManager.Unregister(ID, this);
            }
        }
    }

    public class TriggerManager : MonoBehaviour
    {
        /// <summary>
        /// One manager per scene name; an entry reads as null once its manager has been destroyed.
        /// </summary>
        static Dictionary<string, TriggerManager> Managers = new Dictionary<string, TriggerManager>();
        /// <summary>
        /// Static and shared by all managers, so trigger IDs must be unique across every loaded
        /// scene.
        /// </summary>
        static Dictionary<string, Trigger> Triggers = new Dictionary<string, Trigger>();


        void Awake()
        {
            if (Managers.ContainsKey(gameObject.scene.name))
            {
                // Unity's overloaded comparison treats a destroyed manager as null, so a new one
                // can take over that scene's slot.
                if (Managers[gameObject.scene.name] == null)
                {
                    Managers[gameObject.scene.name] = this;
                }
                else
                {
                    Destroy(gameObject);
                    return;
                }
            }
            else
            {
                Managers.Add(gameObject.scene.name, this);
            }

            // Detached first, because DontDestroyOnLoad works only on root GameObjects.
            transform.SetParent(null);

            DontDestroyOnLoad(gameObject);
        }

        public static bool Register(string id, Trigger trigger)
        {
            if (Triggers.ContainsKey(id))
            {
                TaggedLog.LogWarning(TaggedLog.LogTag.Manager, "Try to register the trigger " + id + ", but it's already registered");
                return false;
            }
            Triggers.Add(id, trigger);
            return true;
        }

        public static void Unregister(string id, Trigger trigger)
        {
            if (Triggers.ContainsKey(id))
            {
                // Removes the entry only when it still belongs to this trigger or its owner was
                // destroyed; a different live trigger under that ID is left in place.
                if (Triggers[id] == null || Triggers[id].Equals(trigger))
                {
                    Triggers.Remove(id);
                }
                else
                {
                    TaggedLog.LogWarning(TaggedLog.LogTag.Manager, "Try to unregister the trigger " + id + ", but it's no longer corresponding to " + trigger);
                }
            }
            else
            {
                TaggedLog.LogWarning(TaggedLog.LogTag.Manager, "Try to unregister the trigger " + id + ", but doesn't is registred");
            }
        }

        /// <summary>
        /// Activates the registered trigger, shows its indication and sets the actions run when the player enters or exits it.
        /// </summary>
        public static void SetTrigger(string id, System.Action onEnter, System.Action onExit, bool HideOnEnter = true)
        {
            // Unknown IDs are ignored without a warning.
            if (!Triggers.ContainsKey(id))
            {
                return;
            }

            Trigger trigger = Triggers[id];
            // The prompt is shown as soon as the zone is armed and cleared on entry; for an ID
            // with no known location it is an empty string.
            SessionMenu.SetMESIndication(TriggerIndications(id));
            trigger.Activate();
            // This wrapper is never null, so Trigger skips its default signal and
            // self-deactivation, and hiding depends on HideOnEnter instead. Each call replaces the
            // previous actions.
            trigger.SetActionOnEnter(() =>
            {
                SessionMenu.ClearMESIndication();
                if (HideOnEnter)
                {
                    trigger.Deactivate();
                }

                if (onEnter != null)
                {
                    onEnter();
                }
            });
            trigger.SetActionOnExit(onExit);
        }
        static string TriggerIndications(string ID)
        {
            string newIndication;
            newIndication = "Rendez-vous à la zone blanche devant";
            // Known IDs add a location to the base sentence; for example, Outdoor_Marin gives a
            // sentence ending in "le bâtiment Marin". Any other ID returns an empty string.
            switch (ID)
            {
                case "Outdoor_Marin":
                    newIndication += " le bâtiment Marin";
                    break;

                case "Outdoor_Alizee":
                    newIndication += " le bâtiment Alizée";
                    break;

                case "Outdoor_Loge":
                    newIndication += " le bureau d'accueil";
                    break;
                default:
                    newIndication = "";
                    break;
            }
            return newIndication;

        }


        public static void Deactivate(string id)
        {
            if (!Triggers.ContainsKey(id))
            {
                return;
            }

            Triggers[id].Deactivate();
        }

        public static bool Activate(string id)
        {
            // False means no trigger is registered under the ID.
            if (!Triggers.ContainsKey(id))
            {
                return false;
            }
            Triggers[id].Activate();
            return true;
        }

        public static void HideAll()
        {
            if (Triggers == null) return;
            // Hides every registered zone but keeps its actions, so a zone brought back with
            // Activate is still armed.
            foreach (string id in Triggers.Keys)
            {
                Triggers[id].Deactivate();
            }
        }
    }
}
