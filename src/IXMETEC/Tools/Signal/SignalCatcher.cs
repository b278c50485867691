/*
 * Base component that links a string id to a UnityEvent. While enabled it holds its id in
 * SignalManager, and a signal sent to that id calls TriggerSelf, which subclasses override to do
 * their own work. An unset id skips registration in OnEnable. Create builds a catcher at runtime
 * and returns a promise that resolves on its first signal.
 */
using RSG;
using UnityEngine;
using UnityEngine.Events;

namespace IXMETEC.Tools.Signal
{
    public class SignalCatcher : MonoBehaviour
    {
        [SerializeField] protected string SignalID;
        [SerializeField] private UnityEvent m_Actions;

        [SerializeField] private bool TriggerOnStart;

        /// <summary>
        /// Whether this catcher holds its id: a duplicate is rejected and must not unregister the
        /// catcher that holds it.
        /// </summary>
        private bool Registered;

        private void OnEnable()
        {
            if (string.IsNullOrEmpty(SignalID)) return;
            Registered = SignalManager.Register(SignalID, this);
        }

        private void OnDisable()
        {
            if (Registered) SignalManager.Unregister(SignalID);
            // Cleared here so that OnDestroy, which follows OnDisable, does not unregister a
            // second time.
            Registered = false;
        }

        public virtual void Start()
        {
            if (TriggerOnStart)
            {
                TriggerSelf();
            }
        }

        public virtual void TriggerSelf()
        {
            m_Actions.Invoke();
        }

        public virtual void AddListener(UnityAction call)
        {
            if (m_Actions == null)
            {
                m_Actions = new UnityEvent();
            }
            m_Actions.AddListener(call);
        }

        public virtual void SetId(string id)
        {
            if (Registered)
            {
                SignalManager.Unregister(SignalID);
            }
            SignalID = id;
            // A rejected duplicate leaves Registered false, so this catcher never unregisters the
            // id's current holder.
            Registered = SignalManager.Register(SignalID, this);
        }

        public static Promise Create(string id, GameObject goRef)
        {
            Promise promise = new Promise();
            SignalCatcher sc = goRef.AddComponent<SignalCatcher>();
            // On an active object, AddComponent has already run OnEnable with no id set, so this
            // call is what registers the new catcher.
            sc.SetId(id);
            // The promise settles on the first signal; later ones find it already resolved.
            bool resolved = false;
            sc.AddListener(() =>
            {
                if (resolved) return;
                resolved = true;
                promise.Resolve();
            });
            return promise;
        }

        void OnDestroy()
        {
            if (Registered)
            {
                SignalManager.Unregister(SignalID);
            }
        }
    }
}
