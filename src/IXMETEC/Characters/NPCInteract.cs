using UnityEngine;
using UnityEngine.Events;

namespace IXMETEC.Characters
{
    public class NPCInteract : MonoBehaviour
    {
        public float triggerDistance = 3f;
        public UnityEvent Interactions;

        protected NPCMove move;

        /// <summary>
        /// While enabled, Interactions fires each time NPCMove reports the target within
        /// triggerDistance. With no NPCMove, it never fires.
        /// </summary>
        private void OnEnable()
        {
            move = GetComponent<NPCMove>();
            if (move)
            {
                move.OnTooClose += OnTooCloseEvent;
            }
        }

        private void OnDisable()
        {
            if (move)
                move.OnTooClose -= OnTooCloseEvent;
        }

        private void OnTooCloseEvent()
        {
            Interactions.Invoke();
        }
    }
}
