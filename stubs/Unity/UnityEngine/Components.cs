// Stand-in for the Unity engine's built-in components and art: plain stand-ins for devices and
// renderers (Animator keeps its parameters, AudioSource plays for its clip's length, cameras,
// renderers, colliders and lights hold their settings), and blank placeholder art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    // ---- art ----

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        internal Texture2D() { }
        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "whiteTexture" };

        /// <summary>Reads the size from a PNG or JPEG header.</summary>
        public bool LoadImage(byte[] bytes)
        {
            var size = Art.ImageSize(bytes);
            if (size == null) return false;
            width = size.Value.w; height = size.Value.h;
            return true;
        }
    }

    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored here, where Unity uses it for the depth buffer's bit
        /// count.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Vector2 pivot { get; internal set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        internal Material() { }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; } = -1;
        /// <summary>
        /// Values go into a private table and never reach color, whereas in Unity setting "_Color"
        /// by name also changes color.
        /// </summary>
        public void SetColor(string name, Color value) => props[name] = value;
        public void SetInt(string name, int value) => props[name] = value;
        /// <summary>
        /// Both keyword calls do nothing here, where Unity switches shader variants on and off.
        /// </summary>
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public enum AudioType { UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>Blank placeholders for art that has no file, and media lengths read from file headers.</summary>
    internal static class Art
    {
        internal static Object Placeholder(Type type, string path)
        {
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = Path.GetFileName(path);
            if (o is AudioClip clip) clip.length = MediaLength(FindMedia(path)) ?? 1f;
            if (o is Video.VideoClip vclip) vclip.m_Length = MediaLength(FindMedia(path)) ?? 1f;
            if (o is Sprite sp) { sp.texture = new Texture2D(1, 1) { name = path }; sp.rect = new Rect(0, 0, 1, 1); }
            return o;
        }

        static byte[] FindMedia(string path)
        {
            foreach (var ext in new[] { ".wav", ".mp3", ".ogg", ".mp4", ".webm" })
            {
                string f = AssetFile.FindFile(path, ext);
                if (f != null) return File.ReadAllBytes(f);
            }
            return null;
        }

        /// <summary>The length in seconds from a WAV, MP3, Ogg or MP4 header, or null.</summary>
        internal static float? MediaLength(byte[] b)
        {
            if (b == null || b.Length < 12) return null;
            string head = System.Text.Encoding.ASCII.GetString(b, 0, 4);
            if (head == "RIFF")
            {
                int pos = 12, byteRate = 0;
                while (pos + 8 <= b.Length)
                {
                    string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                    int size = BitConverter.ToInt32(b, pos + 4);
                    if (id == "fmt ") byteRate = BitConverter.ToInt32(b, pos + 12);
                    if (id == "data" && byteRate > 0) return (float)Math.Min(size, b.Length - pos - 8) / byteRate;
                    pos += 8 + size + (size & 1);
                }
                return null;
            }
            if (head == "OggS")
            {
                int rate = 0;
                for (int i = 0; i + 16 < b.Length; i++)
                    if (b[i] == 1 && System.Text.Encoding.ASCII.GetString(b, i + 1, 6) == "vorbis") { rate = BitConverter.ToInt32(b, i + 12); break; }
                for (int i = b.Length - 14; i >= 0 && rate > 0; i--)
                    if (b[i] == 'O' && b[i + 1] == 'g' && b[i + 2] == 'g' && b[i + 3] == 'S')
                        return (float)BitConverter.ToInt64(b, i + 6) / rate;
                return null;
            }
            if (System.Text.Encoding.ASCII.GetString(b, 4, 4) == "ftyp")
            {
                for (int i = 0; i + 28 < b.Length; i++)
                    if (b[i] == 'm' && b[i + 1] == 'v' && b[i + 2] == 'h' && b[i + 3] == 'd')
                    {
                        int v = b[i + 4];
                        int o = i + 8 + (v == 1 ? 16 : 8);
                        uint scale = BE32(b, o);
                        ulong dur = v == 1 ? ((ulong)BE32(b, o + 4) << 32) | BE32(b, o + 8) : BE32(b, o + 4);
                        return scale > 0 ? (float)dur / scale : (float?)null;
                    }
                return null;
            }
            int start = head.StartsWith("ID3") ? 10 + ((b[6] & 0x7f) << 21 | (b[7] & 0x7f) << 14 | (b[8] & 0x7f) << 7 | (b[9] & 0x7f)) : 0;
            if (start + 4 < b.Length && b[start] == 0xFF && (b[start + 1] & 0xE0) == 0xE0)
            {
                int[] rates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
                int kbps = rates[b[start + 2] >> 4];
                if (kbps > 0) return (b.Length - start) * 8f / (kbps * 1000);
            }
            return null;
        }

        static uint BE32(byte[] b, int o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);

        internal static (int w, int h)? ImageSize(byte[] b)
        {
            if (b == null || b.Length < 24) return null;
            if (b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return ((int)BE32(b, 16), (int)BE32(b, 20));
            if (b[0] == 0xFF && b[1] == 0xD8)
                for (int i = 2; i + 9 < b.Length;)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    int marker = b[i + 1], len = b[i + 2] << 8 | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3) return (b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6]);
                    i += 2 + len;
                }
            return null;
        }
    }

    // ---- devices ----

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
        /// <summary>
        /// Always one here, while Unity gives the current state's length in seconds.
        /// </summary>
        public float length => 1f;
    }

    /// <summary>Keeps its parameters; no animation runs.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public bool applyRootMotion { get; set; }
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        /// <summary>Whether a bool parameter was set to false (not merely never set).</summary>
        internal bool IsSetFalse(string name) => parameters.TryGetValue(name, out var v) && v is bool b && !b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        /// <summary>
        /// The trigger stays true until ResetTrigger, since no transition consumes it as one would
        /// in Unity.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters.Remove(name);
        /// <summary>
        /// Ignores the layer and always reports a finished state (normalizedTime 1) with no
        /// transition, where Unity reports real progress.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { normalizedTime = 1 };
        public bool IsInTransition(int layer) => false;
        /// <summary>
        /// Both look-at calls do nothing here, where Unity feeds them to inverse kinematics.
        /// </summary>
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) { }
        public void SetLookAtPosition(Vector3 position) { }
    }

    /// <summary>Plays for its clip's length, then stops (or starts over when looping).</summary>
    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] bool m_PlayOnAwake = true;
        public bool loop;
        public float volume = 1;
        public float pitch = 1;
        public float spatialBlend;
        public bool mute;
        public bool spatialize;
        public AudioMixerGroup outputAudioMixerGroup;
        bool playing, paused;
        float startedAt, pausedAt;

        public AudioClip clip { get => m_Clip; set { m_Clip = value; playing = false; } }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public bool isPlaying
        {
            get
            {
                if (!playing || paused || m_Clip == null) return false;
                if (Time.time - startedAt >= m_Clip.length)
                {
                    if (loop) startedAt += m_Clip.length * (float)Math.Floor((Time.time - startedAt) / Math.Max(m_Clip.length, 0.001f));
                    else playing = false;
                }
                return playing;
            }
        }
        public float time
        {
            get => playing ? (paused ? pausedAt : Math.Min(Time.time - startedAt, m_Clip?.length ?? 0)) : 0;
            set { if (paused) pausedAt = value; startedAt = Time.time - value; }
        }

        internal void OnEnable() { if (m_PlayOnAwake && m_Clip != null && !playing) Play(); }
        public void Play() { if (m_Clip == null) return; playing = true; paused = false; startedAt = Time.time; }
        /// <summary>
        /// Empty here, so nothing plays, where Unity plays the clip once alongside the current one.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (playing && !paused) { pausedAt = time; paused = true; } }
        /// <summary>
        /// Always fills the buffer with zeros rather than the audio being played.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) => Array.Clear(samples, 0, samples.Length);
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f, farClipPlane = 1000;
        public float orthographicSize = 5;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public bool usePhysicalProperties;
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
        /// <summary>
        /// The screen point is ignored: the ray always starts at the camera and runs along its
        /// forward axis.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) => new Ray(transform.position, transform.forward);
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material material
        {
            // Unity hands back a per-renderer copy of the shared material; here the stored
            // material itself is returned, or a blank one made when none is set.
            get { if (m_Materials == null || m_Materials.Length == 0) m_Materials = new[] { new Material() { name = name } }; return m_Materials[0]; }
            set { if (m_Materials == null || m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        /// <summary>
        /// A box at the transform sized by its scale, not by any mesh as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }
    public class MeshRenderer : Renderer { }

    // ---- physics: trigger zones only ----

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Vector3 center;
        /// <summary>
        /// Ignores rotation and any shape size, boxing the collider by its world scale alone.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.TransformPoint(center), transform.lossyScale);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// Uses only the x scale, where Unity scales by the largest axis.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * radius * 2 * transform.lossyScale.x);
    }
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2;
        /// <summary>
        /// Ignores the transform's scale and the capsule's axis entirely.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), new Vector3(radius * 2, height, radius * 2));
    }
    public class MeshCollider : Collider { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1;
    }

    public class CharacterController : Collider
    {
        public float height = 2, radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    /// <summary>
    /// No physics runs: rays hit nothing, bodies do not fall. Trigger zones work: each frame an
    /// enabled trigger collider whose bounds meet those of a collider with a Rigidbody or a
    /// CharacterController raises OnTriggerEnter on both objects, and OnTriggerExit once apart.
    /// </summary>
    public static class Physics
    {
        static HashSet<(Collider trigger, Collider other)> touching = new HashSet<(Collider, Collider)>();

        internal static void Simulate()
        {
            var colliders = SceneData.AllObjects(false).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled).ToList();
            var bodies = colliders.Where(c => !c.isTrigger && (c is CharacterController || c.attachedRigidbody != null)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var t in colliders.Where(c => c.isTrigger))
                foreach (var b in bodies)
                    if (b.gameObject != t.gameObject && t.bounds.Intersects(b.bounds)) now.Add((t, b));
            // No OnTriggerStay is ever sent, and a trigger never meets another trigger, unlike
            // Unity.
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Send(pair, "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.Contains(p) && p.Item1 != null && p.Item2 != null).ToList()) Send(pair, "OnTriggerExit");
            touching = now;
        }

        static void Send((Collider trigger, Collider other) pair, string message)
        {
            foreach (var mb in pair.trigger.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Engine.CallMethod(mb, message, pair.other);
            foreach (var mb in pair.other.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Engine.CallMethod(mb, message, pair.trigger);
        }

        public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        /// <summary>
        /// Always returns one new group named after subPath, whether or not such a group exists,
        /// where Unity returns only the matching groups.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => new[] { new AudioMixerGroup { name = subPath } };
    }
    public class AudioMixerGroup : Object { }
}
