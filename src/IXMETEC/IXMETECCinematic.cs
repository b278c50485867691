/*
 * Plays a timeline on the PlayableDirector of the same object and, on every physics step while it
 * plays, either keeps the player under the main camera or moves a chosen object onto the virtual
 * camera. When the director stops, the end events run, the virtual camera's priority drops and the
 * object may destroy itself. Awake must assign the director before OnEnable subscribes to its
 * stopped event.
 */
using Cinemachine;
using Veldador.Player;
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Events;

namespace IXMETEC
{
    [RequireComponent(typeof(PlayableDirector))]
    public class IXMETECCinematic : MonoBehaviour
    {
        /// <summary>
        /// Fichier timeline à lire
        /// </summary>
        public PlayableAsset cinematicFile;
        /// <summary>
        /// Caméra utilisée lors de la cinématique
        /// </summary>
        public CinemachineVirtualCamera cinematicCamera;

        public GameObject ObjectToMove;

        [Header("On end actions")]
        public bool DestroyOnEnd = false;

        PlayableDirector director;
        Vector3 pos = Vector3.zero;

        public UnityEvent EventsOnEnd;

        void Awake()
        {
            director = GetComponent<PlayableDirector>();
            // An asset set on this component overrides the director's own; with neither, the
            // cinematic cannot play and Awake throws.
            if (cinematicFile) director.playableAsset = cinematicFile;
            else if (director.playableAsset == null && cinematicFile == null) throw new Exception("No timeline asset found for IXMETEC Cinematic");
        }

        /// <summary>
        /// Lance la cinématique
        /// </summary>
        /// <returns>La durée de la cinématique</returns>
        public double StartCinematic()
        {
            // Raised to 11 only when no object is moved, and set back to 9 at the end, so this
            // camera outranks and then yields to cameras at Cinemachine's default priority of 10.
            if(ObjectToMove == null) cinematicCamera.Priority = 11;
            director.Play();
            return director.duration;
        }
        /// <summary>
        /// En pause
        /// </summary>
        public void Pause()
        {
            director.Pause();
        }
        /// <summary>
        /// En fin de pause
        /// </summary>
        public void Resume()
        {
            director.Resume();
        }
        private void OnEnable()
        {
            director.stopped += InvokeActionsOnEnd;
        }

        private void OnDisable()
        {
            director.stopped -= InvokeActionsOnEnd;
        }


        private void FixedUpdate()
        {
            if (director.state == PlayState.Playing)
            {
                if (ObjectToMove == null)
                {
                    // The player is placed 1.9 units below the camera, so the camera sits that far
                    // above the teleported position throughout playback.
                    pos = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y - 1.9f, Camera.main.transform.position.z);
                    VeldadorPlayer.Instance.Teleport(pos, Camera.main.transform.rotation, true);
                }
                else
                {
                    ObjectToMove.transform.position = cinematicCamera.VirtualCameraGameObject.transform.position;
                    ObjectToMove.transform.rotation = cinematicCamera.VirtualCameraGameObject.transform.rotation;
                }
            }
        }

        /// <summary>
        /// Uses the virtual camera's transform instead of the main camera, applies the same 1.9
        /// offset, and copies only the position to ObjectToMove.
        /// </summary>
        private void TeleportPlayer(PlayableDirector director)
        {
            if (ObjectToMove == null)
            {
                pos = new Vector3(cinematicCamera.transform.position.x, cinematicCamera.transform.position.y - 1.9f, cinematicCamera.transform.position.z);
                VeldadorPlayer.Instance.Teleport(pos, cinematicCamera.transform.rotation, true);
            }
            else
            {
                ObjectToMove.transform.position = cinematicCamera.transform.position;
            }
        }


        /// <summary>
        /// Events fire before the optional Destroy, so listeners still see this object alive.
        /// </summary>
        private void InvokeActionsOnEnd(PlayableDirector director)
        {
            EventsOnEnd.Invoke();
            cinematicCamera.Priority = 9;

            if(DestroyOnEnd) Destroy(gameObject);
        }
    }
}
