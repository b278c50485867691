/*
 * Holds the single persistent player: Awake keeps the first instance across scene loads and
 * destroys any later copy, and the static helpers reach it through Instance. Walking goes to
 * PlayerLegs and a NavMeshAgent, and head turning goes to VeldadorPlayerEyes. The look methods
 * drive the eyes' Cinemachine cameras by priority: a follow camera above 10 is the one in use, and
 * 9 parks it. Sitting and standing move the head height in a coroutine and resolve a promise at
 * the end. LastClicTime records the last mouse activity.
 */
using Cinemachine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXMETEC.Module;
using IXMETEC.Tools;
using UnityEngine;
using UnityEngine.AI;
using RSG;

namespace Veldador.Player
{
    public class VeldadorPlayer : MonoBehaviour
    {
        /// <summary>
        /// Local head heights. IsSittingDown compares exactly against SitHeadPosition, which holds
        /// because HeadUpDown snaps the last step onto its target.
        /// </summary>
        public static readonly float StandHeadPosition = 1.9f;
        public static readonly float SitHeadPosition = 1.4f;

        [SerializeField]
        private Camera MainCamera;

        [SerializeField]
        private NavMeshAgent Agent;
        public PlayerLegs PlayerLegs;
        public VeldadorPlayerEyes PlayerEyes;
        public Transform MinimapCursor;

        /// <summary>
        /// Handles of pending UnsetLookAtSuiviCamera delays, kept so SmoothLookAt can stop them
        /// before they clear the target it has just set.
        /// </summary>
        private List<Coroutine> SwitchCameraCoroutines;
        /// <summary>
        /// Static so that UnlookAtPosition can stop the one-second delay started by LookAtPosition.
        /// </summary>
        private static Coroutine WaitLookingCoroutine;
        public static DateTime LastClicTime;

        public static VeldadorPlayer Instance { get; private set; }
        public static bool IsSittingDown => Instance != null && Instance.PlayerEyes.transform.localPosition.y == SitHeadPosition;
        /// <summary>
        /// If the first follow camera is above priority 10 it holds the target; otherwise the
        /// second one is taken to hold it, because SmoothLookAt always activates one and parks the
        /// other.
        /// </summary>
        public static Transform LookingAt => Instance.SuiviCamera.m_Priority > 10 ? Instance.SuiviCamera.LookAt : Instance.SecondSuivi.LookAt;

        public bool FreezeMovement => PlayerLegs.IsFreezed;

        public CinemachineVirtualCamera VirtualCamera => PlayerEyes.VirtualCamera;
        public CinemachineVirtualCamera SuiviCamera => PlayerEyes.SuiviCamera;
        public CinemachineVirtualCamera SecondSuivi => PlayerEyes.SecondSuiviCamera;

        /// <summary>
        /// A second player logs a warning and destroys its own GameObject before Instance is
        /// touched. SetSpeed(6) comes after Instance is assigned because SetSpeed returns early
        /// while Instance is null.
        /// </summary>
        public virtual void Awake()
        {
            if (VeldadorPlayer.Instance != null)
            {
                Debug.LogWarning("Try to instantiate a new Player, but there's already an existing one.");
                Destroy(gameObject);
                return;
            }

            LastClicTime = DateTime.Now;
            // Given a component, DontDestroyOnLoad keeps its GameObject across scene loads.
            DontDestroyOnLoad(this);

            Instance = this;
            SetSpeed(6);
        }

        private void OnEnable()
        {
            // Signing in counts as activity and resets LastClicTime. The handler is removed in
            // OnDisable so a disabled player is not updated.
            AuthManager.AuthenticatedEvent += InitActivityTracking;
        }

        private void OnDisable()
        {
            AuthManager.AuthenticatedEvent -= InitActivityTracking;
        }

        private void InitActivityTracking()
        {
            VeldadorPlayer.LastClicTime = DateTime.Now;
        }

        /* Update */

        private void Update()
        {
            // Any press, hold or release of the left or right mouse button counts as activity.
            if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) ||
                Input.GetMouseButton(1) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonUp(1))
			{
				LastClicTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Take the focus on keyboard input while the predicat is true.<br>
        /// The predicat needs to be false for the input to refocus.</br>
        /// </summary>
        public void TakeFocusOnInput(Func<bool> predicat)
        {
            // The same predicate goes to legs and eyes. In VeldadorPlayerEyes a predicate is
            // dropped on the first frame it returns true, and focus comes back once none are left.
            PlayerLegs.TakeFocusOnInput(predicat);
            PlayerEyes.TakeFocusOnInput(predicat);
        }

        /* Teleportation */

        public void Teleport(Vector3 position, Quaternion rotation, bool rotate = true)
        {
            // Si le joueur est immobilisé, on réactive l'agent le temps du déplacement
            if (FreezeMovement)
                Agent.enabled = true;

            // Warp places the agent directly at the point without pathing. Zeroing its velocity
            // keeps leftover momentum from carrying it on after the jump.
            Agent.Warp(position);
            Agent.velocity = Vector3.zero;

            // With rotate false, as in Teleport(Vector3), the body and its first child keep their
            // orientation and the rotation argument is ignored.
            if (rotate)
            {
                transform.GetChild(0).localRotation = new Quaternion(0, 0, 0, 0);
                transform.rotation = rotation;
            }

            // On remet l'immob si il la déjà
            if (FreezeMovement)
                Agent.enabled = false;
        }

        /// <summary>
        /// The parameter hides the component's own transform; the argument's position and rotation
        /// are used.
        /// </summary>
        public void Teleport(Transform transform)
        {
            Teleport(transform.position, transform.rotation);
        }

        /// <summary>
        /// Téléporte le joueur à une position sans toucher a sa rotation.
        /// </summary>
        /// <param name="position"></param>
        public void Teleport(Vector3 position)
        {
            Teleport(position, Quaternion.identity, false);
        }

        public Vector3 GetDestination()
        {
            return PlayerLegs.GetDestination();
        }

        /// <summary>
        /// Only the target's position at call time is used; later movement of the transform is not
        /// followed.
        /// </summary>
        public async Task SetDestination(Transform transform)
        {
            await PlayerLegs.SetDestination(transform.position);
        }

        public async Task SetDestination(Vector3 destination)
        {
            await PlayerLegs.SetDestination(destination);
        }

        /* Freeze */

        public void FreezePlayer(bool freezeHead = true)
        {
            PlayerLegs.FreezeMovement();

            if (freezeHead)
                PlayerEyes.freeze = true;
        }

        /// <summary>
        /// Any look target is always released first. While seated, a non-forced call stops there
        /// and legs and eyes stay frozen. With force, StandUp starts raising the head and the head
        /// leaves sitting height on the first frame; legs and eyes are unfrozen at once, and the
        /// legs are unfrozen again when the head arrives.
        /// </summary>
        public void UnfreezePlayer(bool force = false)
        {
            UnlookSecondTarget();

            if (IsSittingDown)
            {
                if (force)
                    StandUp();
                else
                    return;
            }

            PlayerLegs.Unfreeze();

            PlayerEyes.freeze = false;
        }

        /* Alterer Le PLayer */

        public static void SetSpeed(float speed)
        {
            if (Instance == null)
                return;

            // Speed goes straight to the NavMeshAgent, so it applies to the current path too. Both
            // speed helpers do nothing without an instance, and GetSpeed returns 0 then.
            Instance.Agent.speed = speed;
        }

        public static float GetSpeed()
        {
            if (Instance == null)
                return 0f;

            return Instance.Agent.speed;
        }

        #region Head

        /* Head Control */

        public Promise SitDown()
        {
            // The legs freeze only once the head reaches sitting height; the promise resolves
            // after that.
            Promise promise = new Promise();

            StartCoroutine(HeadUpDown(SitHeadPosition, delegate () {
                PlayerLegs.FreezeMovement();
                promise.Resolve();
            }));

            return promise;
        }

        public Promise StandUp()
        {
            Promise promise = new Promise();
            StartCoroutine(HeadUpDown(StandHeadPosition, delegate () {
                PlayerLegs.Unfreeze();
                promise.Resolve();
            }));

            return promise;
        }

        /// <summary>
        /// Moves the head at 0.5 units per second, with the sign set by the side it starts on. An
        /// overshoot is clamped onto the target so the exact comparison can end the loop. Example:
        /// from 1.9 down to 1.4, speed is -0.5 and the move takes about one second. The follow
        /// camera is given the same local position each frame.
        /// </summary>
        IEnumerator HeadUpDown(float position = 1.9f, Action onEnd = null)
        {
            Transform head = PlayerEyes.transform;
            Transform headSuivi = SuiviCamera.transform;
            float speed = 0.5f;
            if (head.localPosition.y > position)
                speed *= -1;

            while (head.localPosition.y != position)
            {
                Vector3 newPos = head.localPosition;
                newPos.y += speed * Time.deltaTime;
                if ((speed > 0 && newPos.y > position) || (speed < 0 && newPos.y < position))
                    newPos.y = position;

                headSuivi.localPosition = head.localPosition = newPos;

                yield return 0;
            }

            onEnd?.Invoke();
        }

        #endregion Head

        #region LookTarget

        public void LookAt(Transform target)
        {
            VirtualCamera.LookAt = target;

            // The composer is added only when missing, so repeated calls don't stack components.
            if (VirtualCamera.GetCinemachineComponent<CinemachineComposer>() == null)            
                VirtualCamera.AddCinemachineComponent<CinemachineComposer>();            
        }

        public void Unlook()
        {
            // The head's local rotation is reset together with the target, so the view returns to
            // the body's facing.
            PlayerEyes.transform.localRotation = Quaternion.identity;
            VirtualCamera.LookAt = null;
        }

        /* Player Objective Control */

        public static Promise TurnHead(Transform target)
        {
            // Returns null, not a promise, when there is no player or no target, so callers have
            // to check.
            if (Instance == null || target == null)
                return null;

            Promise promise = new Promise();
            Instance.StartCoroutine(Instance.TurnHead_Coroutine(target, promise));

            return promise;
        }

        /// <summary>
        /// Waits at least one frame after SmoothLookAt, then until the main camera points within 10
        /// degrees of the target, and then hands control back through UnlookSecondTarget before
        /// resolving.
        /// </summary>
        IEnumerator TurnHead_Coroutine(Transform target, Promise promise)
        {
            SmoothLookAt(target);

            // Measured once from the body's position, so a target that moves afterwards is
            // compared against its starting direction.
            Vector3 targetedForward = (target.position - this.transform.position).normalized;
            do
                yield return 0;
            while (Vector3.Angle(this.MainCamera.transform.forward, targetedForward) > 10);

            UnlookSecondTarget();
            promise.Resolve();
        }

        /// <summary>
        /// Priority 50 makes the follow camera take over. After one second the target passes to the
        /// main virtual camera and the follow camera is parked at 9. Needs Instance to exist.
        /// </summary>
        public static void LookAtPosition(Transform positionTransform)
        {
            Instance.SuiviCamera.LookAt = positionTransform;
            Instance.SuiviCamera.m_Priority = 50;
            WaitLookingCoroutine = Instance.StartCoroutine(WaitLooking(positionTransform));

        }

        private static IEnumerator WaitLooking(Transform positionTransform)
        {
            yield return new WaitForSeconds(1);
            Instance.SuiviCamera.m_Priority = 9;
            Instance.VirtualCamera.LookAt = positionTransform;
        }

        /// <summary>
        /// Stops a pending hand-over so it cannot set the main camera's target after this reset.
        /// </summary>
        public static void UnlookAtPosition()
        {
            if (WaitLookingCoroutine != null)
                Instance.StopCoroutine(WaitLookingCoroutine);
            Instance.SuiviCamera.m_Priority = 9;
            Instance.VirtualCamera.LookAt = null;
        }

        /// <summary>
        /// Alternates between the two follow cameras: if the first is active the target goes to the
        /// second, and the other way round, so Cinemachine blends from the current view to the new
        /// one. CancelUnsetLookAt runs first so a pending three-second clear cannot null the new
        /// target.
        /// </summary>
        public void SmoothLookAt(Transform target, bool perfect = false)
        {
            CancelUnsetLookAt();

            CinemachineComposer composer = null;
            if (SuiviCamera.m_Priority > 10)
            {
                composer = SecondSuivi.GetCinemachineComponent<CinemachineComposer>();
                if (composer == null)
                    composer = SecondSuivi.AddCinemachineComponent<CinemachineComposer>();
                SecondSuivi.m_LookAt = target;
                SecondSuivi.m_Priority = 50;
                SuiviCamera.m_Priority = 9;
                SuiviCamera.m_LookAt = null;
            }
            else
            {
                composer = SuiviCamera.GetCinemachineComponent<CinemachineComposer>();
                if (composer == null)
                    composer = SuiviCamera.AddCinemachineComponent<CinemachineComposer>();
                SuiviCamera.m_LookAt = target;
                SuiviCamera.m_Priority = 50;
                SecondSuivi.m_Priority = 9;
                SecondSuivi.m_LookAt = null;
            }

            // Without perfect, the aim is 1.7 units above the target's pivot with a small dead
            // zone. With perfect, it is the pivot itself with no dead zone.
            if (!perfect)
            {
                composer.m_TrackedObjectOffset = new Vector3(0F, 1.7F, 0F);
                composer.m_DeadZoneWidth = 0.11F;
            }
            else
            {
                composer.m_TrackedObjectOffset = Vector3.zero;
                composer.m_DeadZoneWidth = 0F;
            }

            // The eyes are frozen so mouse look does not fight the camera while it turns.
            PlayerEyes.freeze = true;
            composer.m_CenterOnActivate = false;
            composer.m_HorizontalDamping = 3;
            composer.m_VerticalDamping = 2;
        }

        /// <summary>
        /// The active follow camera's rotation is copied onto the body so the view does not jump
        /// when mouse control returns. Both cameras are then parked at 9.
        /// </summary>
        public void UnlookSecondTarget()
        {
            PlayerEyes.freeze = false;

            if (SuiviCamera.m_Priority > 10)
            {
                transform.rotation = SuiviCamera.transform.rotation;
                SuiviCamera.m_Priority = 9;
            }

            if (SecondSuivi.m_Priority > 10)
            {
                transform.rotation = SecondSuivi.transform.rotation;
                SecondSuivi.m_Priority = 9;
            }

            if (SwitchCameraCoroutines == null)
                SwitchCameraCoroutines = new List<Coroutine>();

            // Their LookAt targets are cleared only after three seconds, so the blend back still
            // aims at the target while it runs.
            SwitchCameraCoroutines.Add(StartCoroutine(UnsetLookAtSuiviCamera()));
        }

        private IEnumerator UnsetLookAtSuiviCamera()
        {
            yield return new WaitForSeconds(3);
            SuiviCamera.m_LookAt = null;
            SecondSuivi.m_LookAt = null;
        }

        private void CancelUnsetLookAt()
        {
            if (SwitchCameraCoroutines != null)
            {
                for (int i = 0; i < SwitchCameraCoroutines.Count; i++)
                    StopCoroutine(SwitchCameraCoroutines[i]);
            }
        }

        #endregion LookTarget

        /// <summary>
        /// UnfreezePlayer is not forced and returns early while seated; StandUp then raises the
        /// player and unfreezes the legs when the head arrives. Clearing clamp lifts the configured
        /// view limits, leaving the default ±75 degree pitch limit.
        /// </summary>
        public static void ResetAll()
        {
            if (Instance == null)
                return;

            Instance.UnfreezePlayer();
            Instance.UnlookSecondTarget();
            Instance.StandUp();
            Instance.PlayerEyes.clamp = false;
        }
    }
}
