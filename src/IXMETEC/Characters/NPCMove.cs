/*
 * Drives an NPC on a NavMeshAgent through three states. IDLE stops it, PATROL walks the child
 * points of PatrolContainer in order, and FOLLOW chases a target until it comes within
 * NPCInteract's triggerDistance. The agent only plans and steers: with updatePosition off,
 * OnAnimatorMove copies its next position onto the transform, while Update feeds a smoothed local
 * velocity to the Animator and calls Move each frame. IDLE sets the agent speed to 0, so every way
 * out of IDLE has to give the speed back.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AI;
using static IXMETEC.Characters.PatrolPointController;

namespace IXMETEC.Characters
{
    [RequireComponent(typeof(NPCInteract))]
    [RequireComponent(typeof(NPCLookAt))]
    public class NPCMove : MonoBehaviour
    {
        public NPCState state = NPCState.IDLE;
        private NPCState oldState = NPCState.IDLE;

        public Transform PatrolContainer;
        public int CurrentPoint = -1;

        [SerializeField]
        private float speed = 5f;
        private Transform target;
        private NPCInteract _interactions;
        private NPCLookAt lookAt;
        public delegate void BasicActions();
        public event BasicActions OnTooClose;

        private NavMeshAgent agent;
        private Animator anim;
        private float curSpeed;

        private Vector3 previousPosition;
        private Vector2 smoothDeltaPosition;
        private Vector2 velocity;

        private void Awake()
        {
            target = transform;
            anim = GetComponent<Animator>();
            _interactions = GetComponent<NPCInteract>();
            agent = GetComponent<NavMeshAgent>();
        }

        void Start()
        {
            agent.updatePosition = false;
            agent.updateRotation = true;
            lookAt = GetComponent<NPCLookAt>();
            Move();
        }

        void Update()
        {
            if (state == NPCState.FOLLOW)
            {
                // Refreshed every frame so that a moving target is tracked.
                agent.destination = target.position;
            }

            // Calcul deltaPosition div√© delta time
            Vector3 worldDeltaPosition = agent.nextPosition - transform.position;

            // Projects the step onto the character's right and forward axes, so SpeedX is sideways
            // speed.
            float dx = Vector3.Dot(transform.right, worldDeltaPosition);
            float dy = Vector3.Dot(transform.forward, worldDeltaPosition);
            Vector2 deltaPosition = new Vector2(dx, dy);

            // At 60 fps deltaTime is about 0.0167, giving smooth ≈ 0.11, so each frame moves 11%
            // of the way toward the new step; a frame of 0.15 s or longer takes the step whole.
            float smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
            smoothDeltaPosition = Vector2.Lerp(smoothDeltaPosition, deltaPosition, smooth);

            // Update velocity if time advances
            if (Time.deltaTime > 1e-5f)
            {
                // Skipped when time barely advances, so the last velocity is kept instead of
                // dividing by almost zero.
                velocity = smoothDeltaPosition / Time.deltaTime;
            }

            bool shouldMove = velocity.magnitude > 0.5f && agent.remainingDistance > agent.radius;

            anim.SetBool("Moving", shouldMove);
            anim.SetFloat("SpeedX", velocity.x);
            anim.SetFloat("SpeedY", agent.desiredVelocity.magnitude);
            // Move runs after the flag above, so the Moving value it sets in IDLE, or on reaching
            // a patrol point, replaces shouldMove for this frame.
            Move();
        }

        public void Move()
        {
            switch (state)
            {
                case NPCState.PATROL:
                    // Acts only once the path is computed and the agent is within 0.5 of its
                    // destination.
                    if (agent.isOnNavMesh && !agent.pathPending && agent.remainingDistance < 0.5f && agent.remainingDistance != -1f)
                    {
                        Patrol();
                        anim.SetBool("Moving", true);
                    }
                    break;
                case NPCState.IDLE:
                    anim.SetBool("Moving", false);
                    agent.speed = 0f;
                    break;
                case NPCState.FOLLOW:
                    // Speed is restored only when IDLE left it at exactly 0.
                    if (agent.speed == 0f)
                    {
                        anim.SetBool("Moving", true);
                        agent.speed = speed;
                    }
                    WatchDistance();
                    break;
            }
        }

        public void SetMovingState(NPCState _state)
        {
            state = _state;
        }

        public void Idle()
        {
            SetMovingState(NPCState.IDLE);
        }

        public async void WaitXSeconds(float second = 1f)
        {
            SetMovingState(NPCState.IDLE);
            // Counts real milliseconds and ignores Time.timeScale; for example, 2.5 s gives 2500.
            await Task.Delay((int)(second * 1000));
            // Patrol has already moved CurrentPoint on to the next point; ResumePatrol heads there
            // and gives the agent back the speed that IDLE set to 0.
            ResumePatrol();
        }

        public void ResumePatrol()
        {
            SetMovingState(NPCState.PATROL);
            if (CurrentPoint == -1)
            {
                agent.destination = PatrolContainer.GetChild(0).position;
            }
            else
            {
                agent.destination = PatrolContainer.GetChild(CurrentPoint).position;
            }

            agent.speed = speed;
        }

        public void Patrol()
        {
            if (PatrolContainer.childCount == 0)
                return;

            agent.speed = speed;

            // For the first walking purpose
            if (CurrentPoint == -1)
            {
                // On first arrival, -1 + 1 sends the agent to child 0 and CurrentPoint becomes 0,
                // with no point action and no signal.
                WalkToNextPoint();
                CurrentPoint++;
                return;
            }

            PatrolPointController currPoint = PatrolContainer.GetChild(CurrentPoint).GetComponent<PatrolPointController>();
            // Acts on the point just reached. WAIT and STOP set IDLE without a new destination, so
            // the NPC stays at the point, and after STOP it stays until something else changes the
            // state.
            switch (currPoint.PointType())
            {
                case PatrolPointType.WALK:
                    WalkToNextPoint();
                    break;
                case PatrolPointType.WAIT:
                    WaitXSeconds(currPoint.WaitingTime);
                    break;
                case PatrolPointType.STOP:
                    SetMovingState(NPCState.IDLE);
                    break;
                case PatrolPointType.DESTROY:
                    currPoint.Trigger();
                    // Returns before the index moves, since the NPC is being destroyed.
                    Destroy(gameObject);
                    return;
            }
            currPoint.Trigger();
            CurrentPoint = CurrentPoint + 1;
            // Example with 3 points: leaving point 2, WalkToNextPoint heads to child 0 and
            // CurrentPoint wraps from 3 to 0.
            if (CurrentPoint >= PatrolContainer.childCount)
            {
                CurrentPoint = 0;
            }
        }

        public void WalkToNextPoint()
        {
            if (CurrentPoint + 1 >= PatrolContainer.childCount)
            {
                agent.destination = PatrolContainer.GetChild(0).position;
                return;
            }
            agent.destination = PatrolContainer.GetChild(CurrentPoint + 1).position;
        }

        private void WatchDistance()
        {
            // target is the NPC itself until Follow sets another, so FOLLOW without a Follow call
            // fires at once, at distance 0.
            if (Vector3.Distance(transform.position, target.position) <= _interactions.triggerDistance)
            {
                OnTooClose?.Invoke();
                SetMovingState(NPCState.IDLE);
            }
        }

        private void OnAnimatorMove()
        {
            transform.position = agent.nextPosition;
        }

        public void Follow(Transform player)
        {
            target = player;
            agent.SetDestination(target.position);
            SetMovingState(NPCState.FOLLOW);
        }

        public void Pause() 
        {
            // A second Pause before Resume overwrites oldState with IDLE.
            oldState = state;
            state = NPCState.IDLE;
        }

        public void Resume()
        {
            state = oldState;
            // IDLE set the agent's speed to 0; a patrol walks on at its speed.
            if (state == NPCState.PATROL)
                agent.speed = speed;
        }
    }
}
