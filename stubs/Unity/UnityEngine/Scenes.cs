// Stand-in for the Unity engine's scene management: the build list, scenes loaded and unloaded
// over frames from Assets/Scenes/<name>.json (any other scene of the build list loads empty),
// the active scene, the DontDestroyOnLoad scene and the sceneLoaded/sceneUnloaded events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int nextHandle;
        internal static List<SceneData> Loaded = new List<SceneData>();
        internal static SceneData Active;
        internal static SceneData DontDestroy = new SceneData("DontDestroyOnLoad", -1) { isLoaded = true };
        internal readonly int handle = ++nextHandle;
        internal readonly string name;
        internal readonly int buildIndex;
        internal bool isLoaded;
        internal readonly List<GameObject> roots = new List<GameObject>();

        internal SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

        internal static SceneData ByHandle(int h) =>
            h == DontDestroy.handle ? DontDestroy : Loaded.FirstOrDefault(s => s.handle == h);

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            if (scene == null)
            {
                // Unity always has a scene; a stand-in run without one gets an untitled scene.
                scene = Active = new SceneData("Untitled", -1) { isLoaded = true };
                Loaded.Add(scene);
            }
            go.sceneData = scene;
            if (!scene.roots.Contains(go)) scene.roots.Add(go);
        }

        internal static void MoveRoot(GameObject go, SceneData scene)
        {
            go.sceneData?.roots.Remove(go);
            AddRoot(go, scene);
        }

        internal static IEnumerable<GameObject> AllRoots() =>
            Loaded.SelectMany(s => s.roots).Concat(DontDestroy.roots).Where(g => !g.destroyed).ToArray();

        internal static IEnumerable<GameObject> AllObjects(bool includeInactive) =>
            AllRoots().SelectMany(r => GameObject.Descendants(r, includeInactive)).Where(g => !g.destroyed);
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        internal Action<AsyncOperation> m_Completed;
        public bool isDone => m_Done;
        public float progress => m_Done ? 1f : m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }
        internal void Complete()
        {
            m_Progress = 1; m_Done = true;
            m_Completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        /// <summary>
        /// Unity's Scene also has rootCount and GetRootGameObjects; this struct has neither, and
        /// the roots can be reached only through SceneData.
        /// </summary>
        internal Scene(SceneData data) { m_Handle = data?.handle ?? 0; }
        SceneData Data => SceneData.ByHandle(m_Handle);
        public int handle => m_Handle;
        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.isLoaded ?? false;
        public bool IsValid() => Data != null;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        static List<string> buildList;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>The build list is ProjectSettings/EditorBuildSettings.json: the scene names in build order.</summary>
        internal static List<string> BuildList
        {
            get
            {
                if (buildList == null)
                {
                    string f = Path.Combine(Application.projectRoot, "ProjectSettings", "EditorBuildSettings.json");
                    buildList = File.Exists(f) ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(f)) : new List<string>();
                }
                return buildList;
            }
        }

        public static int sceneCount => SceneData.Loaded.Count;
        public static int sceneCountInBuildSettings => BuildList.Count;
        public static bool SetActiveScene(Scene scene)
        {
            var d = SceneData.ByHandle(scene.handle);
            if (d == null || !d.isLoaded || d == SceneData.DontDestroy) return false;
            SceneData.Active = d;
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(SceneData.Loaded[index]);
        public static Scene GetSceneByName(string name) =>
            new Scene(SceneData.Loaded.FirstOrDefault(s => s.name == name || s.name == Path.GetFileNameWithoutExtension(name ?? "")));
        public static Scene GetSceneByBuildIndex(int index) => new Scene(SceneData.Loaded.FirstOrDefault(s => s.buildIndex == index));

        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        /// <summary>
        /// LoadScene goes through the async queue with two frames. The first Advance only sets
        /// progress to 0.5, and the second one runs the load. Unity's LoadScene finishes the load
        /// in the next frame.
        /// </summary>
        public static void LoadScene(string name, LoadSceneMode mode) => LoadSceneAsync(name, mode);

        public static AsyncOperation LoadSceneAsync(string name) => LoadSceneAsync(name, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            string sceneName = Path.GetFileNameWithoutExtension(name ?? "");
            int index = BuildList.IndexOf(sceneName);
            if (index < 0)
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            Pending.Add(new PendingOp { op = op, frames = 2, run = () => DoLoad(sceneName, index, mode, op) });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => Unload(SceneData.ByHandle(scene.handle));

        static AsyncOperation Unload(SceneData data)
        {
            if (data == null || !data.isLoaded || data == SceneData.DontDestroy)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (SceneData.Loaded.Count(s => s.isLoaded) <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            Pending.Add(new PendingOp { op = op, frames = 1, run = () => { DoUnload(data); op.Complete(); } });
            return op;
        }

        class PendingOp { public AsyncOperation op; public int frames; public Action run; }
        static List<PendingOp> Pending = new List<PendingOp>();
        internal static bool Busy => Pending.Count > 0;

        /// <summary>Advances the pending loads and unloads by one frame, one at a time in order.</summary>
        internal static void Advance()
        {
            if (Pending.Count == 0) return;
            var p = Pending[0];
            if (--p.frames > 0) { p.op.m_Progress = 0.5f; return; }
            if (!p.op.allowSceneActivation) { p.op.m_Progress = 0.9f; p.frames = 1; return; }
            Pending.RemoveAt(0);
            p.run();
        }

        static void DoLoad(string name, int index, LoadSceneMode mode, AsyncOperation op)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in SceneData.Loaded.ToArray()) DoUnload(s);
            var data = new SceneData(name, index);
            SceneData.Loaded.Add(data);
            if (mode == LoadSceneMode.Single || SceneData.Active == null) SceneData.Active = data;
            var roots = AssetFile.LoadScene(name, data);
            data.isLoaded = true;
            foreach (var r in roots) Engine.Awaken(r);
            op.Complete();
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        static void DoUnload(SceneData data)
        {
            Engine.DestroyRoots(data.roots);
            data.isLoaded = false;
            SceneData.Loaded.Remove(data);
            if (SceneData.Active == data) SceneData.Active = SceneData.Loaded.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(data));
        }
    }
}
