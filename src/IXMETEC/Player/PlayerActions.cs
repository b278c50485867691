/*
 * Gives scenes one component through which to move, teleport and aim the player. It follows the
 * VeldadorPlayer every frame and, at Start, takes that player's eyes and legs, to which most
 * methods delegate. The legs handle destination and freezing, and the eyes hold the Cinemachine
 * cameras. Sitting and standing move the head to a set height in a coroutine, then freeze or
 * release the legs.
 */
using Cinemachine;
using Veldador.Player;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace IXMETEC.Player
{
    public class PlayerActions : MonoBehaviour
    {
        public int Level;
        public User user;
        public string PlayerName = "Alex";
        public string LastName = "Durand";
        public Transform minimap;
        public PlayerLegs m_Moving;
        public VeldadorPlayerEyes m_LookCamera;
        public GameObject m_CameraBrain;
        public CinemachineVirtualCamera VirtualCamera
        {
            get
            {
                return m_LookCamera.VirtualCamera;
            }
        }
        public CinemachineVirtualCamera SuiviCamera
        {
            get
            {
                return m_LookCamera.SuiviCamera;
            }
        }
        /// <summary>
        /// Null when no VeldadorPlayer existed at Start. Update then stops following, and the legs
        /// and eyes keep their inspector values.
        /// </summary>
        private VeldadorPlayer player;

        void Update()
        {
            if (player != null)
            {
                // Height is pinned at 1.8, while x, z and rotation copy the player.
                transform.position = new Vector3(player.transform.position.x, 1.8f, player.transform.position.z);
                transform.rotation = player.transform.rotation;
            }
        }
        void Start()
        {
            if (VeldadorPlayer.Instance != null)
            {
                this.player = VeldadorPlayer.Instance;
                // These public references are replaced at Start by the player's own, overriding
                // any assigned in the inspector.
                this.m_LookCamera = player.PlayerEyes;
                this.m_Moving = player.PlayerLegs;
            }
            else
                Debug.Log("PLAYER IS NULL");
        }
        
        public void Teleport(Transform tr)
        {
            var navMeshAgent = GetComponent<NavMeshAgent>();

            // Warp moves the NavMeshAgent on this object without pathing, and zeroing the velocity
            // stops leftover movement after the jump.
            navMeshAgent.Warp(tr.position);
            navMeshAgent.velocity = Vector3.zero;
            transform.GetChild(0).localRotation = new Quaternion(0, 0, 0, 0);
            transform.rotation = tr.rotation;
        }
        public void Teleport(Vector3 tr, Quaternion rot)
        {
            var navMeshAgent = GetComponent<NavMeshAgent>();

            navMeshAgent.Warp(tr);
            navMeshAgent.velocity = Vector3.zero;
            transform.GetChild(0).localRotation = new Quaternion(0, 0, 0, 0);
            transform.rotation = rot;
        }
        public void Teleport(Vector3 tr)
        {
            var navMeshAgent = GetComponent<NavMeshAgent>();

            // This overload keeps the current rotation.
            navMeshAgent.Warp(tr);
            navMeshAgent.velocity = Vector3.zero;
        }

        public void SitDown()
        {
            // Sitting lowers the head to 1.4 and only then freezes movement; standing raises it to
            // 1.9 before unfreezing.
            StartCoroutine(HeadUpDown(1.4f, () => {
                m_Moving.FreezeMovement();
            }));
        }

        public void StandUp()
        {
            StartCoroutine(HeadUpDown(1.9f, () => {
                m_Moving.Unfreeze();
            }));
        }

        public void SetSpeed(float speed)
        {
            VeldadorPlayer.SetSpeed(speed);
        }

        public void LookAt(Transform target)
        {
            VirtualCamera.LookAt = target;

            // A CinemachineComposer is what aims the camera at LookAt, so one is added only if
            // missing; Unlook removes it again.
            if (VirtualCamera.GetCinemachineComponent<CinemachineComposer>() == null)
            {
                VirtualCamera.AddCinemachineComponent<CinemachineComposer>();
            }
        }
        public void Unlook()
        {
            VirtualCamera.LookAt = null;
            var composer = VirtualCamera.GetCinemachineComponent<CinemachineComposer>();
            if (composer != null)
            {
                Destroy(composer);
            }
        }

        public void GoToPoint(Transform point)
        {
            SetDestination(point.transform.position);
        }

        IEnumerator HeadUpDown(float position = 1.9f, Action onEnd = null)
        {
            var head = this.m_LookCamera.transform;
            float speed = 0.5f;

            if (head.localPosition.y > position)
            {
                // The head moves at 0.5 units per second, downward when above the target, so going
                // from 1.9 to 1.4 takes about one second.
                speed *= -1;
            }

            while (head.localPosition.y != position)
            {
                var pos = head.localPosition;
                pos.y += speed * Time.deltaTime;
                if (speed > 0 && pos.y > position || speed < 0 && pos.y < position)
                {
                    // Snapping to the exact target on overshoot is what lets the loop's equality
                    // test end.
                    pos.y = position;
                }
                head.localPosition = pos;
                yield return 0;
            }

            if (onEnd != null)
            {
                onEnd.Invoke();
            }
        }

        public void SmoothLookAt(Transform target)
        {
            VeldadorPlayer.Instance.SmoothLookAt(target, false);
        }
        
        public void SmoothLookAtPerfect(Transform target)
        {
            VeldadorPlayer.Instance.SmoothLookAt(target, true);
        }

        public void UnlookSecondTarget()
        {
            VeldadorPlayer.Instance.UnlookSecondTarget();
        }

        public Vector3 GetDestination()
        {
            return m_Moving.GetDestination();
        }
        public void SetDestination(Vector3 dest)
        {
            m_Moving.SetDestination(dest);
        }

        public void FreezePlayer(bool freezeHead = true)
        {
            m_Moving.FreezeMovement();
            if (freezeHead)
            {
                // With freezeHead false, the player can still look around while unable to walk.
                m_LookCamera.freeze = true;
            }
        }
        public void UnfreezePlayer()
        {
            // Unfreezing also drops any second look target and always releases the head.
            UnlookSecondTarget();
            m_Moving.Unfreeze();
            m_LookCamera.freeze = false;        
        }
    }
}
