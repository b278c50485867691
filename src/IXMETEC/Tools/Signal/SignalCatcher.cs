using RSG;
using UnityEngine;
using UnityEngine.Events;

namespace IXMETEC.Tools.Signal
{
    public class SignalCatcher : MonoBehaviour
    {
        /// <summary>
        /// Registration lasts from OnEnable to OnDisable. An empty id is never registered.
        /// </summary>
        [SerializeField] protected string SignalID;
        [SerializeField] private UnityEvent m_Actions;

        [SerializeField] private bool TriggerOnStart;

        private void OnEnable()
        {
            if (string.IsNullOrEmpty(SignalID)) return;
            SignalManager.Register(SignalID, this);
        }

        private void OnDisable()
        {
            SignalManager.Unregister(SignalID);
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
            // m_Actions is created on demand if it is null.
            if (m_Actions == null)
            {
                m_Actions = new UnityEvent();
            }
            m_Actions.AddListener(call);
        }

        public virtual void SetId(string id)
        {
            if (!string.IsNullOrEmpty(SignalID))
            {
                SignalManager.Unregister(SignalID);
            }
            SignalID = id;
            SignalManager.Register(SignalID, this);
        }

        public static Promise Create(string id, GameObject goRef)
        {
            Promise promise = new Promise();
            // AddComponent runs OnEnable while the id is still empty, so SetId does the actual
            // registration.
            SignalCatcher sc = goRef.AddComponent<SignalCatcher>();
            sc.SetId(id);
            sc.AddListener(() =>
            {
                promise.Resolve();
            });
            return promise;
        }

        void OnDestroy()
        {
            // A disabled catcher was already removed in OnDisable.
            if (this.enabled && !string.IsNullOrEmpty(SignalID))
            {
                SignalManager.Unregister(SignalID);
            }
        }
    }
}
