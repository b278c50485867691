/*
 * While enabled, each frame warps its own NavMeshAgent to a point that lies distance units ahead
 * of the player's current destination, along the player's forward direction, and copies the
 * player's rotation. Move and Immobilize toggle this, starting from MoveOnAwake.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Veldador.Player
{
    [RequireComponent(typeof(NavMeshAgent))]
    public class PlayerTaking : MonoBehaviour
    {
        [SerializeField] bool MoveOnAwake = false;
        [SerializeField] float distance = 1f;
        private NavMeshAgent agent;

        void Awake()
        {
            agent = GetComponent<NavMeshAgent>();
            enabled = MoveOnAwake;
        }

        public void Move() => enabled = true;
        public void Immobilize() => enabled = false;

        void Update()
        {
            // A destination of (0,0,0), forward (0,0,1) and distance 1 give (0,0,1).
            var dest = VeldadorPlayer.Instance.GetDestination() + VeldadorPlayer.Instance.transform.forward * distance;
            // Any exception from the warp or the rotation is swallowed for that frame, and the
            // next frame tries again.
            try
            {
                agent.Warp(dest);
                transform.rotation = VeldadorPlayer.Instance.transform.rotation;
            }
            catch { }
        }
    }
}
