/*
 * Marks one patrol point for NPCMove: its type decides what an arriving NPC does, WaitingTime sets
 * the length of a WAIT pause in seconds, and Trigger sends ToTrigger as a signal unless it is
 * blank. In the editor, each point is drawn as a small yellow wire sphere.
 */
using IXMETEC.Tools.Signal;
using UnityEngine;
using UnityEngine.AI;

namespace IXMETEC.Characters
{
    public class PatrolPointController : MonoBehaviour
    {

        public enum PatrolPointType { STOP, WAIT, WALK, DESTROY }
        [SerializeField]
        private PatrolPointType m_Type;
        [SerializeField]
        private string ToTrigger;
        public float WaitingTime;

        private NavMeshAgent agent;
        public PatrolPointType PointType()
        {
            return m_Type;
        }

        public void Trigger()
        {
            if (!string.IsNullOrWhiteSpace(ToTrigger))
            {
                SignalManager.SendSignal(ToTrigger);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, 0.2f);
        }
    }
}
