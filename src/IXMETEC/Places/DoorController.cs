/*
 * Rotates a door around its vertical axis by driving the y component of its rotation quaternion
 * toward a target. It also publishes any door that has an ID into the Doors table of its place's
 * controller. Open and Close only store the target and enable the component. Update then steps
 * toward the target each frame, and on arrival the component disables itself and runs the optional
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IXMETEC.Places
{
    public class DoorController : MonoBehaviour
    {
        [SerializeField]
        private InteriorController.Place PlaceName;

        [SerializeField]
        private string DoorID;

        /// <summary>
        /// Maps each Place value to its controller's static Doors dictionary, so registration fills
        /// AlizeeController.Doors, MarinController.Doors or Loge_LocalTechniqueController.Doors.
        /// </summary>
        static private Dictionary<InteriorController.Place, Dictionary<string, DoorController>> PlaceControllerDoors = new Dictionary<InteriorController.Place, Dictionary<string, DoorController>>
        {
            {InteriorController.Place.Alizee, AlizeeController.Doors},
            {InteriorController.Place.Marin, MarinController.Doors},
            {InteriorController.Place.Loge, IXMETEC.Places.Loge_LocalTechniqueController.Doors},
        };
        private float startingAngle;
        private float aimedAngle;
        private Action OnEnd;

        private void Awake()
        {
            // The component stays disabled until Open is called, so Update does no work for a door
            // at rest.
            this.enabled = false;
            this.RegisterDoor();
        }

        private void RegisterDoor()
        {
            if (string.IsNullOrWhiteSpace(DoorID)) return;

            // With a duplicate ID, the first door stays registered and this one is not added.
            if (!PlaceControllerDoors[this.PlaceName].ContainsKey(this.DoorID))
            {
                PlaceControllerDoors[PlaceName].Add(DoorID, this);
            }
        }

        // Update is called once per frame
        void Update()
        {
            Moving();
        }

        private void Moving()
        {
            var difBefore = aimedAngle - startingAngle / 2f;
            var difNow = aimedAngle - transform.rotation.y;
            // Speed is twice the remaining gap, clamped to [-1, 1] and raised to a magnitude of at
            // least 0.1. Opening 90 degrees from 0 gives a target of 0.707, and the first speed of
            // 1.414 clamps to 1. Near the end, a gap of 0.03 gives 0.06, which is raised to 0.1.
            float speed;
            if (difBefore < difNow)
            {
                speed = (transform.rotation.y - startingAngle) * 2f;
            }
            else
            {
                speed = (aimedAngle - transform.rotation.y) * 2f;
            }
            speed = speed > 1f ? 1f : speed < -1f ? -1f : speed;

            int sign = speed > 0 ? 1 : -1;
            speed = sign * speed < 0.1f ? sign * 0.1f : speed;

            float newAngle = transform.rotation.y + speed * Time.deltaTime;

            if (sign * speed > 0 && sign * newAngle > sign * aimedAngle)
            {
                newAngle = this.aimedAngle;
                this.enabled = false;
                this.OnEnd?.Invoke();
            }
            else if (speed < 0 && newAngle < aimedAngle)
            {
                newAngle = aimedAngle;
            }

            var rot = transform.rotation;
            rot.y = newAngle;
            transform.rotation = rot;
        }

        public void Knock()
        {
        }

        public void Open(float angle)
        {
            this.Open(angle, null);
        }

        public void Open(float angle, Action onEnd)
        {
            this.startingAngle = transform.rotation.y;
            this.enabled = true;
            // The target y value is the sine of half the angle in degrees. 90 becomes 0.707.
            this.aimedAngle = Mathf.Sin(angle * Mathf.Deg2Rad / 2f);
            this.OnEnd = onEnd;
        }

        public void Close()
        {
            Close(null);
        }

        public void Close(Action onEnd)
        {
            // Closing is opening to angle 0, whose target y is 0.
            Open(0f, onEnd);
        }

        private void OnDestroy()
        {
            UnregisterDoor();
        }

        private void UnregisterDoor()
        {
            if (string.IsNullOrWhiteSpace(DoorID)) return;

            // A duplicate door leaves the first door's entry in place.
            if (PlaceControllerDoors[this.PlaceName].ContainsKey(this.DoorID) && PlaceControllerDoors[PlaceName][DoorID] == this)
            {
                PlaceControllerDoors[PlaceName].Remove(DoorID);
            }
        }
    }
}
