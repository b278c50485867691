// Stand-in for the Unity engine's video, navigation and timeline modules: plain devices driven by
// the frame loop. VideoPlayer plays for its clip's length (read from the file's own header),
// NavMeshAgent walks straight to its destination at its speed, PlayableDirector runs for its
// asset's duration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>Devices advanced once a frame by the engine.</summary>
    internal static class Devices
    {
        static List<Action> ticks = new List<Action>();
        static bool hooked;
        internal static void Register(Action tick)
        {
            if (!hooked) { Engine.Tick += () => { foreach (var t in ticks.ToArray()) t(); }; hooked = true; }
            ticks.Add(tick);
        }
        internal static void Unregister(Action tick) => ticks.Remove(tick);
        internal static readonly HttpClient Http = new HttpClient();
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { RenderTexture = 2, APIOnly = 4 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, APIOnly = 3 }

    public sealed class VideoClip : Object
    {
        internal float m_Length = 1;
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        [SerializeField] VideoClip m_Clip;
        [SerializeField] string m_Url = "";
        [SerializeField] VideoSource m_Source;
        public bool playOnAwake = true;
        public bool isLooping;
        public bool waitForFirstFrame = true;
        public bool skipOnDrop = true;
        public float playbackSpeed = 1;
        public VideoRenderMode renderMode;
        public RenderTexture targetTexture;
        public Camera targetCamera;
        public VideoAudioOutputMode audioOutputMode;
        public event EventHandler prepareCompleted, loopPointReached;

        double length_ = -1;
        double position;
        bool playing, preparing;
        float lastTick;
        Action tick;
        readonly Dictionary<ushort, bool> mutes = new Dictionary<ushort, bool>();

        public VideoClip clip { get => m_Clip; set { m_Clip = value; Reset(); } }
        public string url { get => m_Url; set { m_Url = value ?? ""; Reset(); } }
        public VideoSource source { get => m_Source; set => m_Source = value; }
        public bool isPrepared => length_ >= 0;
        public bool isPlaying => playing;
        public double length => Math.Max(length_, 0);
        /// <summary>
        /// Frame numbers here assume a fixed 30 frames a second, unlike Unity, which counts with
        /// the clip's own frame rate; a 2-second clip gives frameCount 60.
        /// </summary>
        public ulong frameCount => (ulong)(length * 30);
        public long frame { get => (long)(position * 30); set => time = value / 30.0; }
        public double time
        {
            get => position;
            set { position = Math.Max(0, Math.Min(value, length)); }
        }
        public Texture texture => isPrepared ? targetTexture ?? (Texture)new Texture2D(1920, 1080) { name = m_Url } : null;

        void Reset() { length_ = -1; position = 0; playing = false; preparing = false; }

        /// <summary>Reads the length from the clip or the file at the url (its own header), then reports prepared.</summary>
        public void Prepare()
        {
            if (isPrepared || preparing) return;
            preparing = true;
            if (m_Source == VideoSource.VideoClip && m_Clip != null) { Prepared(m_Clip.m_Length); return; }
            string u = m_Url;
            var ctx = System.Threading.SynchronizationContext.Current;
            Task.Run(async () =>
            {
                byte[] bytes = u.StartsWith("http") ? await Devices.Http.GetByteArrayAsync(u)
                    : File.ReadAllBytes(u.StartsWith("file://") ? new Uri("file:///" + u.Substring(7).TrimStart('/')).LocalPath : u);
                return Art.MediaLength(bytes) ?? 1f;
            }).ContinueWith(t => ctx.Post(_ =>
            {
                if (u != m_Url || this == null) return;
                if (t.IsFaulted) { preparing = false; }
                else Prepared(t.Result);
            }, null));
        }

        void Prepared(float len)
        {
            preparing = false;
            length_ = len;
            prepareCompleted?.Invoke(this);
            if (playing) Started();
        }

        public void Play()
        {
            if (playing) return;
            playing = true;
            if (!isPrepared) Prepare();
            else Started();
        }

        void Started()
        {
            lastTick = Time.time;
            if (tick == null) Devices.Register(tick = Advance);
        }

        void Advance()
        {
            if (this == null) { Devices.Unregister(tick); return; }
            float now = Time.time;
            if (!playing || !isPrepared || !isActiveAndEnabled) { lastTick = now; return; }
            position += (now - lastTick) * playbackSpeed;
            lastTick = now;
            if (position >= length)
            {
                if (isLooping) position = 0;
                else { position = length; playing = false; }
                loopPointReached?.Invoke(this);
            }
        }

        public void Pause() { if (!isPrepared) Prepare(); playing = false; }
        public void Stop() { playing = false; position = 0; length_ = -1; preparing = false; }
        /// <summary>
        /// Audio routing and track switches are ignored here, so no sound is played, unlike Unity,
        /// which sends the chosen tracks to the given AudioSource.
        /// </summary>
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) => mutes[trackIndex] = mute;
    }
}

namespace UnityEngine.AI
{
    /// <summary>Walks in a straight line to its destination at its speed; every point is on the mesh.</summary>
    public sealed class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120;
        public float acceleration = 8;
        public float stoppingDistance;
        public float radius = 0.5f;
        public float height = 2;
        public bool autoBraking = true;
        public bool updatePosition = true;
        public bool updateRotation = true;
        Vector3 m_Destination;
        bool m_HasPath;
        Vector3 m_Next;
        Action tick;

        public Vector3 destination { get => m_HasPath ? m_Destination : transform.position; set => SetDestination(value); }
        /// <summary>
        /// No path is ever computed, so pathPending is always false and any active agent counts as
        /// on the mesh, unlike Unity, where isOnNavMesh needs the agent placed on a baked NavMesh.
        /// </summary>
        public bool pathPending => false;
        public bool isOnNavMesh => isActiveAndEnabled;
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity => m_HasPath ? (m_Destination - Position).normalized * speed : Vector3.zero;
        public Vector3 nextPosition { get => Position; set => m_Next = value; }
        public float remainingDistance => m_HasPath ? Vector3.Distance(Position, m_Destination) : 0;
        Vector3 Position => updatePosition ? transform.position : m_Next;

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) { Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh."); return false; }
            m_Destination = target; m_HasPath = true;
            if (tick == null) Devices.Register(tick = Walk);
            return true;
        }
        /// <summary>
        /// Warp always succeeds here, unlike Unity, which returns false when the position is not on
        /// a NavMesh.
        /// </summary>
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; m_Next = newPosition; m_HasPath = false; velocity = Vector3.zero; return true; }

        void Walk()
        {
            if (this == null) { Devices.Unregister(tick); return; }
            if (!m_HasPath || !isActiveAndEnabled || Time.deltaTime <= 0) { velocity = Vector3.zero; return; }
            Vector3 pos = Position, to = m_Destination - pos;
            // The agent here moves at full speed from the first frame and turns at once, ignoring
            // acceleration, angularSpeed and autoBraking, unlike Unity's agent; speed 3.5 over a
            // 0.02 s frame moves exactly 0.07 units.
            float step = speed * Time.deltaTime, dist = to.magnitude;
            // As Unity's agent, it stops within stoppingDistance of the destination (halfway into
            // that radius), so remainingDistance stays above 0 when stoppingDistance is.
            if (stoppingDistance > 0 && dist <= stoppingDistance) { velocity = Vector3.zero; return; }
            float stopAt = stoppingDistance * 0.5f;
            Vector3 next = dist - step > stopAt ? pos + to / dist * step : m_Destination - to / dist * stopAt;
            velocity = (next - pos) / Time.deltaTime;
            if (updatePosition) transform.position = next; else m_Next = next;
            if (updateRotation && dist > 1e-3f) transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0, to.z));
            if (Vector3.Distance(next, m_Destination) <= stopAt + 1e-3f) velocity = Vector3.zero;
        }
    }

}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }
    public enum DirectorWrapMode { Loop = 1, None = 2 }

    public class PlayableAsset : ScriptableObject
    {
        public double m_Duration = 1;
        public virtual double duration => m_Duration;
    }

    /// <summary>Runs for its timeline asset's duration, then raises stopped.</summary>
    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset;
        public DirectorWrapMode extrapolationMode = DirectorWrapMode.None;
        public bool playOnAwake;
        public event Action<PlayableDirector> stopped;
        public PlayState state { get; private set; }
        public double time { get; set; }
        public double duration => playableAsset?.duration ?? 0;
        Action tick;

        public void Play()
        {
            state = PlayState.Playing; time = 0;
            if (tick == null) Devices.Register(tick = Advance);
        }
        public void Pause() { state = PlayState.Paused; }
        public void Resume() => state = PlayState.Playing;
        public void Stop() { if (state == PlayState.Playing || time > 0) { state = PlayState.Paused; time = 0; stopped?.Invoke(this); } }
        void Advance()
        {
            if (this == null) { Devices.Unregister(tick); return; }
            if (state != PlayState.Playing) return;
            time += Time.deltaTime;
            // The director always stops at the end here, even when extrapolationMode is Loop,
            // unlike Unity, which wraps time back to the start.
            if (time >= duration) Stop();
        }
    }
}

namespace UnityEngine.XR { internal static class XRNamespace { } }
namespace UnityEngine.SocialPlatforms { internal static class SocialPlatformsNamespace { } }
namespace UnityEngine.SocialPlatforms.Impl { internal static class SocialPlatformsImplNamespace { } }
namespace UnityEngine.Assertions { internal static class AssertionsNamespace { } }

namespace UnityEngine
{
    /// <summary>Animator states are not run, so these callbacks are never raised.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneUtility
    {
        /// <summary>
        /// The path is built from a fixed Assets/Scenes folder and the build list entry, unlike
        /// Unity, which returns each scene's real path from the build settings.
        /// </summary>
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < SceneManager.BuildList.Count ? "Assets/Scenes/" + SceneManager.BuildList[buildIndex] + ".unity" : "";
    }
}

namespace UnityEngine
{
    /// <summary>Immediate-mode GUI: only the change flag and the clipboard are used.</summary>
    public static class GUI
    {
        public static bool changed { get; set; }
    }
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
    public class TextEditor
    {
        public string text = "";
        int selectStart, selectEnd;
        public void SelectAll() { selectStart = 0; selectEnd = text.Length; }
        public void Copy() { if (selectEnd > selectStart) GUIUtility.systemCopyBuffer = text.Substring(selectStart, selectEnd - selectStart); }
        public bool Paste() { text = text.Substring(0, selectStart) + GUIUtility.systemCopyBuffer + text.Substring(Math.Min(selectEnd, text.Length)); return true; }
    }
}
