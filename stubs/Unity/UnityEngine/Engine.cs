// Stand-in for the Unity engine's player loop: the life-cycle messages, the frame order
// (Start, Update, Invoke, coroutines, LateUpdate, end of frame), Destroy at the end of the frame,
// and the main-thread SynchronizationContext that lets async methods resume on the frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Runs posted continuations on the frame loop after Update and the coroutines, as Unity's own context does.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public int Pending => queue.Count;
        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == Engine.MainThreadId) d(state);
            else { var done = new ManualResetEventSlim(); Post(s => { d(s); done.Set(); }, state); done.Wait(); }
        }
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>async void methods running, and when one last started or ended (for the host's settling).</summary>
        internal int Operations;
        internal DateTime LastOperation;
        public override void OperationStarted() { Interlocked.Increment(ref Operations); LastOperation = DateTime.Now; }
        public override void OperationCompleted() { Interlocked.Decrement(ref Operations); LastOperation = DateTime.Now; }
        public void Drain()
        {
            int n = queue.Count;
            while (n-- > 0 && queue.TryDequeue(out var item))
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal static class Engine
    {
        internal static int MainThreadId;
        internal static MainThreadContext Context = new MainThreadContext();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static event Action Tick;
        /// <summary>The host's input for this frame, run after Input is read and before Start and Update.</summary>
        internal static List<Action> HostInput = new List<Action>();

        class InvokeEntry { public MonoBehaviour owner; public string method; public float at; }

        internal static void Init()
        {
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var m)) return m;
                for (Type t = type; t != null && t != typeof(object) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                         .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                methodCache[(type, name)] = m;
                return m;
            }
        }

        /// <summary>Calls a message by name; exceptions are logged as Unity does and the loop goes on.</summary>
        internal static object CallMethod(object target, string name, object arg, bool log = true)
        {
            var m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try
            {
                var ps = m.GetParameters();
                return m.Invoke(m.IsStatic ? null : target, ps.Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static void Message(MonoBehaviour mb, string name)
        {
            var r = CallMethod(mb, name, null);
            if (r is System.Collections.IEnumerator routine && name == "Start") mb.StartCoroutine(routine);
        }

        // ---- activation ----

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (c.go.activeInHierarchy) Activate(mb);
            }
        }

        static void Activate(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (!mb.awoken) { mb.awoken = true; Message(mb, "Awake"); }
            if (mb.m_Enabled && !mb.enableCalled && mb.go.activeInHierarchy && !mb.destroyed)
            {
                mb.enableCalled = true;
                Message(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.enableCalled)
            {
                mb.enableCalled = false;
                Message(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.go != null && mb.go.activeInHierarchy)
            {
                if (b.m_Enabled) Activate(mb); else Deactivate(mb);
            }
        }

        /// <summary>
        /// Recomputes activeInHierarchy below go, then sends Awake/OnEnable/OnDisable to what
        /// changed, parents first: as in Unity the whole tree has its new state before any message.
        /// </summary>
        internal static void RefreshActivation(GameObject go)
        {
            var changed = new List<GameObject>();
            MarkActive(go, changed);
            foreach (var g in changed)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        if (g.activeCached) Activate(mb);
                        else { Deactivate(mb); Coroutine.StopAll(mb); }
                    }
        }

        static void MarkActive(GameObject go, List<GameObject> changed)
        {
            if (go == null || go.isAsset) return;
            var p = go.transform.parent;
            bool placed = p != null ? !p.go.isAsset : go.sceneData != null;
            bool now = go.m_Active && placed && (p == null || p.go.activeCached);
            if (now != go.activeCached)
            {
                go.activeCached = now;
                changed?.Add(go);
            }
            foreach (var child in go.transform.children) MarkActive(child.go, changed);
        }

        /// <summary>
        /// Activates a freshly built tree (scene load, Instantiate): the whole tree is active first,
        /// so an Awake finds the components below it; then Awake and OnEnable per object, parents
        /// first.
        /// </summary>
        internal static void Awaken(GameObject root)
        {
            root.activeCached = false;
            MarkActive(root, null);
            Wake(root);
        }

        static void Wake(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    behaviours.Add(mb);
                    if (go.activeCached) Activate(mb);
                }
            foreach (var child in go.transform.children.ToArray()) Wake(child.go);
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            lock (destroyQueue) destroyQueue.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyTree(go);
                    if (go.transform.m_Parent != null) go.transform.m_Parent.children.Remove(go.transform);
                    else go.sceneData?.roots.Remove(go);
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) { Deactivate(mb); if (mb.awoken) Message(mb, "OnDestroy"); StopFor(mb); }
                    c.destroyed = true;
                    c.go?.components.Remove(c);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.go);
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    Deactivate(mb);
                    if (mb.awoken) Message(mb, "OnDestroy");
                    StopFor(mb);
                }
            go.activeCached = false;
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
        }

        /// <summary>Destroys a scene's objects at once, as an unload does.</summary>
        internal static void DestroyRoots(IEnumerable<GameObject> roots)
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
        }

        static void StopFor(MonoBehaviour mb)
        {
            Coroutine.StopAll(mb);
            invokes.RemoveAll(i => i.owner == (object)mb);
        }

        // ---- invoke ----

        internal static void AddInvoke(MonoBehaviour mb, string method, float time) =>
            invokes.Add(new InvokeEntry { owner = mb, method = method, at = Time.time + time });
        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            invokes.RemoveAll(i => i.owner == (object)mb && (method == null || i.method == method));

        // ---- finding ----

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
                return SceneData.AllObjects(includeInactive).Cast<Object>();
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return Resources.LoadedAssets().Where(type.IsInstanceOfType);
            return SceneData.AllObjects(includeInactive)
                .SelectMany(g => g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)
                    && (includeInactive || !(c is Behaviour b) || b.enabled)))
                .Cast<Object>();
        }

        // ---- the frame ----

        internal static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            foreach (var a in HostInput.ToArray())
            {
                HostInput.Remove(a);
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }

            foreach (var mb in Snapshot())
                if (!mb.started && mb.isActiveAndEnabled && mb.awoken)
                {
                    mb.started = true;
                    Message(mb, "Start");
                }

            // Physics steps exactly once per frame here, and each started script gets exactly one
            // FixedUpdate, just before its Update. Unity instead runs physics and FixedUpdate on a
            // fixed timestep, so a frame may have none, one or several.
            Physics.Simulate();
            foreach (var mb in Snapshot())
                if (mb.started && mb.isActiveAndEnabled) { CallIf(mb, "FixedUpdate"); CallIf(mb, "Update"); }

            foreach (var inv in invokes.ToArray())
            {
                if (inv.at > Time.time || !invokes.Contains(inv) || Object.IsNull(inv.owner)) continue;
                invokes.Remove(inv);
                CallMethod(inv.owner, inv.method, null);
            }

            Coroutine.StepAll(false);
            SceneManagement.SceneManager.Advance();
            Tick?.Invoke();
            Context.Drain();

            // The animation pass: scripts beside an enabled Animator take over its root motion.
            foreach (var mb in Snapshot())
                if (mb.started && mb.isActiveAndEnabled && FindMethod(mb.GetType(), "OnAnimatorMove") != null && mb.GetComponent<Animator>() is Animator a && a.enabled)
                    CallMethod(mb, "OnAnimatorMove", null);

            foreach (var mb in Snapshot())
                if (mb.started && mb.isActiveAndEnabled) CallIf(mb, "LateUpdate");
            UI.LayoutGroup.LayoutAll();

            Coroutine.StepAll(true);
            RunDestroyQueue();
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void CallIf(MonoBehaviour mb, string name)
        {
            if (!mb.destroyed && FindMethod(mb.GetType(), name) != null) CallMethod(mb, name, null);
        }

        static MonoBehaviour[] Snapshot() => behaviours.Where(b => !b.destroyed).ToArray();

        static void RunDestroyQueue()
        {
            List<Object> due;
            lock (destroyQueue)
            {
                due = destroyQueue.Where(d => d.at <= Time.time).Select(d => d.obj).ToList();
                destroyQueue.RemoveAll(d => d.at <= Time.time);
            }
            foreach (var o in due) DestroyNow(o);
        }

        internal static void Quit()
        {
            foreach (var mb in Snapshot()) if (mb.awoken) CallIf(mb, "OnApplicationQuit");
        }
    }
}
