/*
 * Turns an animated character toward a target in two independent ways. LookTowards sets IK look-at
 * weights that OnAnimatorIK applies to the head and body, and LookAtTarget rotates the whole
 * transform toward a Transform or a point. Both are read in OnAnimatorIK, so they act only while
 * the Animator runs its IK pass; StopLooking clears both.
 */
using UnityEngine;

namespace IXMETEC.Characters
{
    [RequireComponent(typeof(Animator))]
    public class NPCLookAt : MonoBehaviour
    {
        public Transform head;

        public Vector3 lookAtTargetPosition;

        public float lookAtCoolTime = 0.2f;
        public float lookAtHeatTime = 0.2f;
        public bool looking = true;

        private Vector3 lookAtPosition;
        private Animator animator;
        private float timing;

        private Transform target;

        private float bodyWeight;
        private float headWeight;

        private bool lookAt = false;
        private Vector3 targetPosition; 
        // Start is called before the first frame update
        void Start()
        {
            animator = GetComponent<Animator>();
            looking = false;
            // Without a head the component disables itself; the public methods turn it back on.
            if (!head)
            {
                Debug.Log("No head transform - LookAt disabled");
                enabled = false;
                looking = false;
                return;
            }

            lookAtTargetPosition = head.position + transform.forward;
            lookAtPosition = lookAtTargetPosition;
        }

        public void OnAnimatorIK()
        {
            if (animator && target != null)
            {
                // Body and head weights stay 0 until LookTowards sets them to 0.1 and 0.3; the
                // eyes get 0 and the clamp is 0.5.
                float lookWeight = looking ? 1 : 0;
                animator.SetLookAtWeight(lookWeight,
                                            bodyWeight,
                                            headWeight,
                                            0.00f,
                                            0.5f);

                animator.SetLookAtPosition(target.position);
            }

            if (lookAt) 
            {
                timing += Time.deltaTime;

                // A Transform given earlier still wins over a point passed to
                // LookAtTarget(Vector3), because that overload leaves target as it is.
                var dir = (target != null) ? (target.position - transform.position) : (targetPosition - transform.position);
                var lookAtRotation = Quaternion.LookRotation(dir);

                // Turns at most 100 degrees per second, so a 90 degree turn takes about 0.9 s.
                transform.rotation = Quaternion.RotateTowards(transform.rotation, lookAtRotation, 100 * Time.deltaTime);
            }
        }

        public void LookTowards(Transform tr)
        {
            target = tr;
            looking = true;
            bodyWeight = 0.1f;
            headWeight = 0.3f;
            enabled = true;
        }

        public void LookAtTarget(Transform tr)
        {
            target = tr;
            lookAt = true;
            timing = 0f;
            enabled = true;
        }

        public void LookAtTarget(Vector3 pos)
        {
            targetPosition = pos;
            lookAt = true;
            timing = 0f;
            enabled = true;
        }

        public void StopLooking()
        {
            looking = false;
            lookAt = false;
            enabled = false;
        }
    }
}
