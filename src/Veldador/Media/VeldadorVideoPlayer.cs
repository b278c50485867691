/*
 * Plays clips through two VideoPlayers used in turn. The next clip is prepared on the idle player,
 * and visibility is swapped only after that player has reached frame 2. In integrated mode, a
 * single persistent instance renders on mesh renderers, moves itself to a named VideoFrame, and
 * for ranges longer than 10 ms can turn and walk the player toward the frame's pivot and position
 * while freezing it. Otherwise, output goes through RawImage and CanvasGroup pairs. Play returns a
 * promise resolved when the range ends, and Clear, called on scenario end or by ForceStop, stops
 * coroutines and both players.
 */
using Veldador.Player;
using RSG;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Video;

namespace Veldador.Media
{
    public class VeldadorVideoPlayer : MonoBehaviour
    {
        /// <summary>
        /// Set only by the integrated instance. The static IsPlaying and ForceStop look only at
        /// this one.
        /// </summary>
        public static VeldadorVideoPlayer IntegratedVideoPlayer { get; private set; }

        [SerializeField] private VideoPlayer VideoOne;
        [SerializeField] private VideoPlayer VideoTwo;


        [SerializeField] private bool VideoIntegree = false;

        private Transform Pivot;
        private Transform PlayerPosition;

        private MeshRenderer VideoOne_Mesh;
        private MeshRenderer VideoTwo_Mesh;
        private CanvasGroup VideoOne_Canvas;
        private CanvasGroup VideoTwo_Canvas;

        public static bool IsPlaying
        {
            get
            {
                // Reports only the integrated player, and false when none exists.
                return (IntegratedVideoPlayer != null && (IntegratedVideoPlayer.VideoOne.isPlaying || IntegratedVideoPlayer.VideoTwo.isPlaying));
            }
        }

        public float Time
        {
            get
            {
                // Time and TimeLength are in seconds and read from the player currently shown
                // (Video).
                return (float)Video.time;
            }
        }

        public float TimeLength
        {
            get
            {
                return (float)Video.length;
            }
        }

        /// <summary>
        /// Chooses the roles: Video is the player shown, and VideoFlip is the one the next clip
        /// loads into. When true, VideoOne is the one shown.
        /// </summary>
        bool flip = false;

        private void Awake()
        {
            if (VideoIntegree)
            {
                // Any later integrated copy destroys itself, and the first one persists across
                // scenes.
                if (IntegratedVideoPlayer != null)
                {
                    GameObject.Destroy(gameObject);
                    return;

                }
                VideoOne_Mesh = VideoOne.GetComponent<MeshRenderer>();
                VideoTwo_Mesh = VideoTwo.GetComponent<MeshRenderer>();

                IntegratedVideoPlayer = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                VideoOne_Canvas = VideoOne.GetComponent<CanvasGroup>();
                // In non-integrated mode, each player is shown through its RawImage.
                VideoOne.GetComponent<UnityEngine.UI.RawImage>().texture = VideoOne.texture;

                VideoTwo_Canvas = VideoTwo.GetComponent<CanvasGroup>();
                VideoTwo.GetComponent<UnityEngine.UI.RawImage>().texture = VideoTwo.texture;
            }

            // Every scenario end clears playback. OnDestroy removes the handler.
            Runner.ScenarioRunner.ScenarioEnding += ClearOnEnding;
        }

        private void ClearOnEnding(string s) => Clear();

        private void OnDestroy() => Runner.ScenarioRunner.ScenarioEnding -= ClearOnEnding;


        VideoPlayer Video
        {
            get
            {
                return (flip) ? VideoOne : VideoTwo;
            }
        }

        VideoPlayer VideoFlip
        {
            get
            {
                return (flip) ? VideoTwo : VideoOne;
            }
        }

        CanvasGroup Video_Canvas
        {
            get
            {
                return (flip) ? VideoOne_Canvas : VideoTwo_Canvas;
            }
        }

        CanvasGroup VideoFlip_Canvas
        {
            get
            {
                return (flip) ? VideoTwo_Canvas : VideoOne_Canvas;
            }
        }

        MeshRenderer Video_Mesh
        {
            get
            {
                return (flip) ? VideoOne_Mesh : VideoTwo_Mesh;
            }
        }

        MeshRenderer VideoFlip_Mesh
        {
            get
            {
                return (flip) ? VideoTwo_Mesh : VideoOne_Mesh;
            }
        }

        public Promise Play(string url,string frameID = null)
        {
            return Play(url,-1,-1,frameID);
        }

        /// <summary>
        /// from and to are in milliseconds, and -1 means from the start or to the end of the clip.
        /// If Clear runs before the range ends, the coroutine stops and this promise is never
        /// resolved.
        /// </summary>
        public Promise Play(string url, float from, float to,string frameID)
        {
            Promise promise = new Promise();
            StartCoroutine(Play_Coroutine(url, from, to, frameID, promise));
            return promise;
        }

        private bool RestrictPlayerPosition = false;

        private void SetFrame(string frameID)
        {
            // A blank or unknown ID returns without changes, so Pivot and PlayerPosition keep the
            // previous frame's values.
            VideoFrame frame = VideoFrame.GetFrame(frameID);

            if (frame == null) return;
            // A move of more than 1 unit stops the clip shown before the player jumps.
            if((transform.position - frame.transform.position).magnitude > 1)
            {
                this.Video.Stop();
            }
            transform.rotation = frame.transform.rotation;
            transform.position = frame.transform.position;
            transform.localScale = frame.transform.localScale;

            Pivot = frame.Pivot;
            PlayerPosition = frame.PlayerPosition;
            RestrictPlayerPosition = frame.PlayerPosition != null;
        }

        IEnumerator Play_Coroutine(string url, float from, float to, string frameID , Promise promise)
        {
            // Set once the range has played, so a walk that ends later does not freeze the player.
            bool played = false;
            if (VideoIntegree)
            {
                SetFrame(frameID);
            }


            // The range is in milliseconds, so this needs more than 10 ms. Play(url) passes -1 and
            // -1, a difference of 0, so it never turns or walks the player.
            if (VideoIntegree && to - from > 10)
            {
                if (Pivot != null)
                {
                    // Turns the player only if it looks at nothing, or at a point 0.5 units or
                    // more from the pivot.
                    if (VeldadorPlayer.LookingAt == null || (VeldadorPlayer.LookingAt.position - Pivot.position).magnitude >= 0.5f)
                        VeldadorPlayer.Instance.SmoothLookAt(Pivot, true);
                }
                if (PlayerPosition != null)
                {
                    Vector3 position = VeldadorPlayer.Instance.transform.position;
                    // Only horizontal distance counts. The walk runs fire-and-forget, so playback
                    // does not wait for the player to arrive before freezing, and the freeze is
                    // skipped if playback has already ended.
                    position.y = 0;
                    Vector3 destination = PlayerPosition.position;
                    destination.y = 0;
                    if ((position - destination).magnitude > 0.1f)
                        new Action(async () =>
                        {
                            await VeldadorPlayer.Instance.SetDestination(PlayerPosition);
                            if (!played)
                                VeldadorPlayer.Instance.FreezePlayer(true);
                        }).Invoke();
                    else
                        VeldadorPlayer.Instance.FreezePlayer(true);
                }
            }

            Video.Pause();
            VideoFlip.Pause();
            if (from > 0)
            {
                // When seeking within the clip already on screen, the roles swap so that the shown
                // player seeks itself rather than the idle one loading the same url.
                if (Video.url == url)
                {
                    flip = !flip;
                }
            }
            else
            {
                // A negative from, such as the default -1, starts at 0.
                from = 0;
            }

            if(VideoFlip.url != url)
                VideoFlip.url = url;
            // Milliseconds to seconds: a from of 2500 seeks to 2.5 s.
            VideoFlip.time = from / 1000.0f;
            VideoFlip.Prepare();

            // Waits frame by frame, with no timeout.
            while (!VideoFlip.isPrepared)
                yield return 0;

            // -1 means the clip's full length. Otherwise milliseconds become seconds, so 12000
            // gives 12.
            if (to == -1)
                to = (float)VideoFlip.length;
            else
                to /= 1000.0f;


            if (!VideoIntegree)
            {
                VideoFlip.GetComponent<UnityEngine.UI.RawImage>().texture = VideoFlip.texture;
            }

            VideoFlip.Play();

            // The old output stays visible until the new player reaches frame 2.
            while (VideoFlip.frame < 2)
                yield return 0;

            if (!VideoIntegree)
            {
                VideoFlip_Canvas.alpha = 1;
                Video_Canvas.alpha = 0;
            }
            else
            {
                VideoFlip_Mesh.enabled = true;
                Video_Mesh.enabled = false;
            }

            // The player just started becomes Video, and the loop below watches it.
            flip = !flip;
            while (Video.isPlaying)
            {
                // frame -1 means no frame yet, so the time test waits for one. Reaching to pauses
                // the clip and unfreezes the player.
                if(Video.frame != -1 && Video.time >= to)
                {
                    this.Video.Pause();
                    
                    VeldadorPlayer.Instance.UnfreezePlayer(false);
                    break;
                }
                yield return 0;
            }
            played = true;
            // A to past the clip's end is never reached: the clip stops on its own.
            if (to > Video.length)
                VeldadorPlayer.Instance.UnfreezePlayer(false);

            if (VideoIntegree)
            {
                VeldadorPlayer.Instance.UnlookSecondTarget();
            }


            // Resolved after the player has been unfrozen and released from its look target.
            promise.Resolve();
        }

        public void Clear()
        {
            // Stopping coroutines ends any pending Play without resolving its promise.
            StopAllCoroutines();
            if (VideoIntegree)
            {
                if (VideoOne != null)
                {
                    VideoOne.Stop();
                    VideoTwo.Stop();



                }
            }
            else
            {
                if (VideoOne != null)
                {
                    // Non-integrated mode also drops the RawImage textures. Play sets the texture
                    // again on the player it loads.
                    VideoOne.GetComponent<UnityEngine.UI.RawImage>().texture = null;
                    VideoTwo.GetComponent<UnityEngine.UI.RawImage>().texture = null;
                    VideoOne.Stop();
                    VideoTwo.Stop();

                }
            }
        }

        public static void ForceStop()
        {
            // Does nothing when no integrated player exists.
            if (IntegratedVideoPlayer == null) return;
            IntegratedVideoPlayer.Clear();
        }
    }
}
