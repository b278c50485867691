/*
 * Moves the player's NavMeshAgent each frame through a priority chain. Unfinished input predicates
 * come first, then a scripted destination, then a freeze; otherwise the keyboard axes rotate and
 * push the agent. The static LastMovementTime is refreshed by manual movement, scripted walking,
 * authentication, and every free frame while a video or visio call plays. SetDestination enables
 * the agent and awaits arrival. FreezeMovement disables the agent, while GoToDestination briefly
 * re-enables a frozen agent so a scripted walk can finish.
 */
using System;
using Veldador.Media;
using Veldador.UI;
using UnityEngine;
using UnityEngine.AI;

namespace Veldador.Player
{
    [RequireComponent(typeof(NavMeshAgent))]
    public class PlayerLegs : MonoBehaviour
    {
        [SerializeField] private NavMeshAgent agent;
        [SerializeField] private FootStep FootStep;

        private bool HasTarget;
        public bool IsFreezed { get; private set; }

        private void Awake()
        {
            agent.stoppingDistance = .1f;
            LastMovementTime = DateTime.Now;
        }

        private void OnEnable() => AuthManager.AuthenticatedEvent += InitActivityTracking;
        private void OnDisable() => AuthManager.AuthenticatedEvent -= InitActivityTracking;

        private void InitActivityTracking() => LastMovementTime = DateTime.Now;

        private void Update()
        {
            // Nothing runs while a path is still being computed, so remainingDistance is never
            // read before the path exists.
            if (agent.enabled && agent.pathPending) return;

            // While any predicate still returns false, footsteps are silenced and input cannot
            // move the player.
            if (CheckPredicats())       FootStep.Play(false);
            else if (GoToDestination()) return;
            else if (IsFreezed)         return;
            else
            {
                Rotate();
                Move();
                if (VideoPedagogique.IsPlaying || VeldadorVideoPlayer.IsPlaying || VisioCall.IsActive)
                    LastMovementTime = DateTime.Now;
            }
        }

        #region CHECK PREDICATS
        private System.Collections.Generic.List<Func<bool>> FocusOnInput =
            new System.Collections.Generic.List<Func<bool>>();
        
        private bool CheckPredicats()
        {
            if (FocusOnInput.Count == 0) return false;

            // Iterating backwards keeps RemoveAt from skipping the next entry. Null predicates and
            // those that return true are dropped.
            for (var i = FocusOnInput.Count - 1; i >= 0; i--)
            {
                if (FocusOnInput[i] == null || FocusOnInput[i]())
                    FocusOnInput.RemoveAt(i);
            }

            return FocusOnInput.Count > 0;
        }
        #endregion

        #region GO_TO_DESTINATION
        private bool GoToDestination()
        {
            if (!HasTarget) return false;

            LastMovementTime = DateTime.Now;
            // if not totally Unfreeze, enable it
            if (IsFreezed) agent.enabled = true;

            // With stoppingDistance 0.1, a remaining 0.5 keeps the target and 0.05 clears it.
            // Exactly 0 also keeps the target.
            if (agent.remainingDistance > agent.stoppingDistance || agent.remainingDistance == 0f)
                return true;

            HasTarget = false;
            // if is Freeze, disable again
            if (IsFreezed) agent.enabled = false;

            return true;
        }
        #endregion

        #region MOVEMENT
        private void Rotate()
        {
            var horizontal = Input.GetAxis("Horizontal");
            if (horizontal == 0f) return;
            LastMovementTime = DateTime.Now;
            // At full axis the player turns 120 degrees per second.
            transform.Rotate(0, horizontal * Time.deltaTime * 120, 0);
        }

        private void Move()
        {
            var vertical = Input.GetAxis("Vertical");
            if (vertical == 0f)
            {
                FootStep.Play(false);
                return;
            }

            LastMovementTime = DateTime.Now;
            FootStep.Play(true);
            // Warp sets the position directly, at speed × axis × deltaTime per frame: speed 4,
            // axis 1 and 0.02 s give 0.08 units.
            agent.Warp(transform.position + transform.forward * agent.speed * vertical * Time.deltaTime);
        }
        #endregion

        #region PUBLIC
        public Vector3 GetDestination() => agent.destination;

        public async System.Threading.Tasks.Task SetDestination(Vector3 dest)
        {
            // HasTarget makes GoToDestination take priority over keyboard input in Update.
            agent.enabled = HasTarget = true;
            agent.destination = dest;
            await AwaitEndDestination();
        }

        private async System.Threading.Tasks.Task AwaitEndDestination()
        {
            var counter = 0;
            var lastPos = transform.position;
            await System.Threading.Tasks.Task.Delay(50);
            // Polls every 50 ms and stops when within stoppingDistance or after 10 consecutive
            // polls (about 500 ms) without movement, so a blocked path does not wait forever.
            while (agent.remainingDistance > agent.stoppingDistance && counter < 10)
            {
                await System.Threading.Tasks.Task.Delay(50);
                if (lastPos.Equals(transform.position))
                    counter++;
                else
                    counter = 0;
                lastPos = transform.position;
            }
        }

        // predicat must be delegate with return bool (delete condition)
        public void TakeFocusOnInput(Func<bool> predicat)
        {
            // Null predicates are ignored, so they never block input.
            if (predicat == null) return;
            FocusOnInput.Add(predicat);
        }

        // freeze player to place
        public void FreezeMovement()
        {
            IsFreezed = true;
            agent.updatePosition = false;
            agent.enabled = false;
            FootStep.Stop();
        }

        // unfreeze player total
        public void Unfreeze()
        {
            IsFreezed = false;
            agent.enabled = true;
            agent.updatePosition = true;
        }
        #endregion

        /// <summary>
        /// Static and shared, so every PlayerLegs writes the same timestamp.
        /// </summary>
        public static DateTime LastMovementTime;
    }
}
