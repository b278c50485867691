/*
 * Turns the view with the mouse: while the left button is held over no UI, yaw goes onto the
 * player body and pitch onto this head transform, each limited when clamp is set. While the
 * vertical axis is pressed, it instead eases the head's pitch back toward level. Each frame the
 * focus predicates are checked first. Any pending predicate blocks mouse look, and freeze, which
 * VeldadorPlayer sets during scripted looks, blocks both paths. LastMovementTime records the last
 * look or walk input.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Veldador.Player
{
    public class VeldadorPlayerEyes : MonoBehaviour
    {
        public bool freeze = false;
        public float lookSpeed = 2f;
        Transform player;

        /// <summary>
        /// Limits in degrees. The Y pair bounds body yaw and the X pair head pitch, and both apply
        /// only while clamp is set.
        /// </summary>
        public float minYAngle = -45.0f;
        public float maxYAngle = 45.0f;
        public float minXAngle = -75.0f;
        public float maxXAngle = 75.0f;

        // Vitesse d'alignement de la tête après un mouvement du joueur.
        public float alignmentSpeed = 1f;
        public bool clamp = false;

        public CinemachineVirtualCamera VirtualCamera;
        public CinemachineVirtualCamera SuiviCamera;
        public CinemachineVirtualCamera SecondSuiviCamera;

        public static DateTime LastMovementTime;

        // Use this for initialization
        void Start()
        {
            // Requires VeldadorPlayer.Awake to have set the instance first.
            player = VeldadorPlayer.Instance.transform;
			LastMovementTime = DateTime.Now;
		}

        private void OnEnable()
        {
            AuthManager.AuthenticatedEvent += InitActivityTracking;
        }

        private void OnDisable()
        {
            AuthManager.AuthenticatedEvent -= InitActivityTracking;
        }

        private void InitActivityTracking()
        {
            VeldadorPlayerEyes.LastMovementTime = DateTime.Now;
        }

        /// <summary>
        /// Euler angles come back as 0 to 360, so a negative input is shifted up first. Angles
        /// above 180 count as negative and are kept within 360+from to 360+to; the rest are capped
        /// at to. Example with -45 to 45: 300 becomes 315, which is -45, and 50 becomes 45.
        /// </summary>
        float ClampAngle(float angle, float from, float to)
        {
            if (angle < 0f) angle = 360 + angle;
            if (angle > 180f) return Mathf.Min(Mathf.Max(angle, 360 + from), 360 + to);
            return Mathf.Min(angle, to);
        }

        /// <summary>
        /// A pair of zeros keeps that axis's current limits, so (0, 0, -30, 30) changes only pitch.
        /// clamp is switched on in every case.
        /// </summary>
        public void ClampPlayerVision(float minYClamp, float maxYClamp, float minXClamp, float maxXClamp)
        {
            if (minXClamp != 0 || maxXClamp != 0)
            {
                minXAngle = minXClamp;
                maxXAngle = maxXClamp;
            }

            if (minYClamp != 0 || maxYClamp != 0)
            {
                minYAngle = minYClamp;
                maxYAngle = maxYClamp;
            }

            clamp = true;
        }

        public void UnClampPlayerVision()
        {
            clamp = false;
        }

        public void SetRotation(Quaternion rotation) { }

        // Update is called once per frame
        void Update()
        {
            CheckPredicats();

            // Mouse look needs an EventSystem in the scene and a pointer that is not over UI. Walk
            // centring needs only the vertical axis and no freeze, so it still runs while focus is
            // taken.
            if (!freeze && HasFocusOnInput && Input.GetMouseButton(0) && EventSystem.current != null && !EventSystem.current.IsPointerOverGameObject())
            {
                _rotateCameraAndPlayer();
            }
            else if (!freeze && Input.GetAxis("Vertical") != 0)
            {
                _centerCameraWhenMoving();
            }
        }

        #region Predicat

        private bool HasFocusOnInput = true;
        private List<Func<bool>> FocusOnInput = new List<Func<bool>>();

        /// <summary>
        /// Scans backward so RemoveAt does not skip entries. A predicate is dropped when it is null
        /// or returns true. Focus is lost while any remain and comes back on the frame the last one
        /// is dropped. Nothing changes in frames where the list starts empty.
        /// </summary>
        private void CheckPredicats()
        {
            if (FocusOnInput.Count > 0)
            {
                for (int i = FocusOnInput.Count - 1; i >= 0; i--)
                {
                    if (FocusOnInput[i] == null || FocusOnInput[i]())
                    {
                        FocusOnInput.RemoveAt(i);
                    }
                }

                if (HasFocusOnInput && FocusOnInput.Count > 0)
                {
                    HasFocusOnInput = false;
                }
                else if (!HasFocusOnInput && FocusOnInput.Count == 0)
                {
                    HasFocusOnInput = true;
                }
            }
        }

        /// <summary>
        /// Take the focus on keyboard input while the predicat is true.<br>
        /// The predicat needs to be false for the input to refocus.</br>
        /// </summary>
        public void TakeFocusOnInput(Func<bool> predicat)
        {
            if (predicat == null)
            {
                return;
            }

            FocusOnInput.Add(predicat);
        }

        #endregion

        /// <summary>
        /// Pitch between 180 and 360 (tilted one way) is pushed up toward 360, and pitch between 5
        /// and 180 is pushed down; 0 to 5 is left alone. The rate is |vertical| × alignmentSpeed ×
        /// 10 degrees per second and is halved in the last few degrees. Example: with
        /// alignmentSpeed 1 and full input, it is 10 degrees per second, then 5 near level.
        /// </summary>
        void _centerCameraWhenMoving()
        {
            LastMovementTime = DateTime.Now;
            float forcedAlignmentSpeed = alignmentSpeed;

            Vector3 rotTemp = transform.eulerAngles;

            if (rotTemp.x > 180f && rotTemp.x < 360f)
            {
                if (rotTemp.x> 353 && rotTemp.x <= 360)
                {
                    forcedAlignmentSpeed = alignmentSpeed / 2;
                }
                Vector3 newRot = transform.eulerAngles + new Vector3(Mathf.Abs(Input.GetAxis("Vertical")) * forcedAlignmentSpeed * 10 * Time.deltaTime, 0f, 0f);
                transform.eulerAngles = newRot;
            }

            else if (rotTemp.x > 5f && rotTemp.x <= 180f)
            {
                if (rotTemp.x > 5 && rotTemp.x <= 7)
                {
                    forcedAlignmentSpeed = alignmentSpeed / 2;
                }
                Vector3 newRot = transform.eulerAngles - new Vector3(Mathf.Abs(Input.GetAxis("Vertical")) * forcedAlignmentSpeed * 10 * Time.deltaTime, 0f, 0f);
                transform.eulerAngles = newRot;
            }
        }

        /// <summary>
        /// Same as _rotateCameraAndPlayer but with the sign of both mouse axes reversed, and it
        /// does not update LastMovementTime.
        /// </summary>
        void _rotateCameraInverted()
        {
            Vector3 newTarg = player.transform.eulerAngles + new Vector3(0, Input.GetAxis("Mouse X") * lookSpeed * 10 * Time.deltaTime, 0f);
            if (clamp)
            {
                newTarg.y = ClampAngle(newTarg.y, minYAngle, maxYAngle);
            }
            player.transform.eulerAngles = newTarg;

            Vector3 newRot = transform.eulerAngles + new Vector3(-Input.GetAxis("Mouse Y") * 10 * Time.deltaTime * lookSpeed, 0f, 0f);
            if (clamp)
            {
                newRot.x = ClampAngle(newRot.x, minXAngle, maxXAngle);
            }
            else
            {
                newRot.x = ClampAngle(newRot.x, -75, 75);
            }

            transform.eulerAngles = newRot;
        }

        void _rotateCameraAndPlayer()
        {
            LastMovementTime = DateTime.Now;
            // Yaw changes by -Mouse X × lookSpeed × 10 × deltaTime, applied to the player body
            // rather than to this head.
            Vector3 newTarg = player.transform.eulerAngles + new Vector3(0, -Input.GetAxis("Mouse X") * lookSpeed * 10 * Time.deltaTime, 0f);
            if (clamp)
            {
                newTarg.y = ClampAngle(newTarg.y, minYAngle, maxYAngle);
            }
            player.transform.eulerAngles = newTarg;

            // Pitch is always limited: to the configured range when clamp is set, otherwise to ±75
            // degrees.
            Vector3 newRot = transform.eulerAngles + new Vector3(Input.GetAxis("Mouse Y") * 10 * Time.deltaTime * lookSpeed, 0f, 0f);
            if (clamp)
            {
                newRot.x = ClampAngle(newRot.x, minXAngle, maxXAngle);
            }
            else
            {
                newRot.x = ClampAngle(newRot.x, -75f, 75f);
            }

            transform.eulerAngles = newRot;

        }
    }
}
