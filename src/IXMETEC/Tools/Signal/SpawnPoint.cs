/*
 * Marks a place to move either a chosen Transform or the player to. Being a SignalCatcher, it
 * teleports when its signal arrives instead of running the inherited actions. Points with Always
 * set also enter a static table keyed by signal id, which the static Teleport searches. In that
 * table a later Awake with the same id replaces the earlier point rather than being refused,
 * unlike SignalManager.
 */
using System.Collections.Generic;
using Veldador.Player;
using UnityEngine;
using UnityEngine.AI;

namespace IXMETEC.Tools.Signal
{
    public class SpawnPoint : SignalCatcher
    {
        [SerializeField] private Transform ObjectToMove;
        [SerializeField] private bool freezePlayer;
        [SerializeField] private float customPlayerEyesY;
        [SerializeField] bool Always;

        static Dictionary<string, SpawnPoint> SpawnPoints = new Dictionary<string, SpawnPoint>();

        void Awake()
        {
            if (!Always)
                return;

            if (SpawnPoints.ContainsKey(SignalID))
            {
                SpawnPoints[SignalID] = this;
            }
            else
            {
                SpawnPoints.Add(SignalID, this);
            }
        }

        public static void Teleport(string id)
        {
            if (string.IsNullOrWhiteSpace(id) || !SpawnPoints.ContainsKey(id))
                return;

            SpawnPoints[id].Teleport();
        }

        public void Teleport()
        {
            if (transform == null)
                return;

            if (ObjectToMove != null)
            {
                NavMeshAgent agent = ObjectToMove.GetComponent<NavMeshAgent>();
                if (agent != null)
                {
                    // An object with a NavMeshAgent is moved through Warp, which repositions the
                    // agent itself on the NavMesh. Other objects have their position set directly.
                    agent.Warp(transform.position);
                }
                else
                {
                    ObjectToMove.position = transform.position;
                }
                ObjectToMove.rotation = transform.rotation;
            }
            else
            {
                VeldadorPlayer.Instance.Teleport(this.transform);
                // A customPlayerEyesY of 0 means unset and falls back to the standing height, so
                // an eye height of exactly 0 cannot be chosen.
                var head = customPlayerEyesY != 0 ? customPlayerEyesY : VeldadorPlayer.StandHeadPosition;

                if (VeldadorPlayer.Instance.PlayerEyes.transform.localPosition.y != head)
                {
                    VeldadorPlayer.Instance.PlayerEyes.transform.localPosition = new Vector3(
                        0,
                        head,
                        0
                    );
                }

                // Movement is set on every teleport, so a point without the freeze flag also
                // releases a freeze left by an earlier one.
                if (freezePlayer)
                {
                    VeldadorPlayer.Instance.PlayerLegs.FreezeMovement();
                }
                else
                {
                    VeldadorPlayer.Instance.PlayerLegs.Unfreeze();
                }
            }
        }

        public override void TriggerSelf()
        {
            Teleport();
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.blue;
            // Editor marker: a sphere of radius 0.2 at the point and a half-unit line along its
            // forward direction.
            Gizmos.DrawWireSphere(transform.position, 0.2f);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, transform.position + transform.forward / 2);
        }

        void OnDestroy()
        {
            if (!Always)
                return;

            // A newer point that took over the id keeps it.
            if (SpawnPoints.ContainsKey(SignalID) && SpawnPoints[SignalID] == this)
            {
                SpawnPoints.Remove(SignalID);
            }
        }
    }
}
