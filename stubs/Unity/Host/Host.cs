// Stand-in for the Unity player that hosts the game: it boots the first scene, runs the frame loop,
// prints what is visible on screen and feeds the player's input from text commands (DESIGN.md,
// "Host"): screen, click N|text, type N text, choose N option, drag N M, key KeyCode[+KeyCode],
// hold KeyCode seconds, wait seconds, quit. The same host is driven from tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public sealed class Host
    {
        static bool booted;
        readonly Stopwatch clock = Stopwatch.StartNew();
        double lastFrame;
        List<Item> items = new List<Item>();

        /// <summary>What the host writes: screens and command replies.</summary>
        public TextWriter Out { get; set; } = Console.Out;
        /// <summary>A command waits until nothing is loading for this long (seconds).</summary>
        public float QuietTime { get; set; } = 1.2f;
        /// <summary>The longest a command waits for the game to settle (seconds).</summary>
        public float SettleTimeout { get; set; } = 15f;
        public bool Quitting => Application.quitRequested;
        public static IReadOnlyList<string> Errors => Debug.Errors;
        public static IReadOnlyList<string> OpenedUrls => Application.OpenedUrls;

        Host() { }

        /// <summary>
        /// Starts the game as the player does: a fresh run (statics reset as a new process would
        /// have them), the RuntimeInitializeOnLoadMethod methods, then the first scene.
        /// </summary>
        public static Host Boot(string firstScene = null, string dataFolder = null, string projectRoot = null)
        {
            projectRoot = projectRoot ?? FindProjectRoot();
            if (booted) ResetStatics();
            else
            {
                // The player's names and version are known before any of the game's statics.
                Application.projectRoot = projectRoot;
                TakeInitialStatics();
            }
            booted = true;
            Application.projectRoot = projectRoot;
            Application.dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "veldador-data");
            Directory.CreateDirectory(Application.dataFolder);
            // Timers resume async methods through the thread pool; a small pool on a busy machine
            // would delay them well past their time.
            ThreadPool.SetMinThreads(16, 16);
            Engine.Init();
            var host = new Host();
            RunInitializers(t => t != RuntimeInitializeLoadType.AfterSceneLoad);
            if (firstScene != null)
            {
                SceneManager.LoadScene(firstScene);
                host.Frame();
                while (SceneManager.Busy) host.Frame();
            }
            RunInitializers(t => t == RuntimeInitializeLoadType.AfterSceneLoad);
            return host;
        }

        static string FindProjectRoot()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "ProjectSettings", "EditorBuildSettings.json"))) return d.FullName;
            return Directory.GetCurrentDirectory();
        }

        static List<Assembly> scripts;

        /// <summary>
        /// The game's script assemblies: those built against the engine, found from the loaded ones
        /// through their references (the start program and tests themselves left out).
        /// </summary>
        static IEnumerable<Assembly> ScriptAssemblies()
        {
            if (scripts != null) return scripts;
            var engine = typeof(GameObject).Assembly;
            string name = engine.GetName().Name;
            scripts = new List<Assembly> { engine };
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { queue.Enqueue(Assembly.Load(AssemblyName.GetAssemblyName(dll))); } catch (Exception) { }
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                var refs = a.GetReferencedAssemblies();
                if (a == engine || !seen.Add(a.FullName) || !refs.Any(r => r.Name == name)) continue;
                if (a != Assembly.GetEntryAssembly() && !refs.Any(r => r.Name.StartsWith("xunit"))) scripts.Add(a);
                foreach (var r in refs)
                    try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
            }
            return scripts;
        }

        static void RunInitializers(Func<RuntimeInitializeLoadType, bool> which)
        {
            var methods = ScriptAssemblies().SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, attr: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.attr != null && which(x.attr.loadType))
                .OrderByDescending(x => (int)x.attr.loadType).ToList();
            foreach (var (m, _) in methods)
            {
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }

        static List<(FieldInfo field, object value)> initialStatics;

        /// <summary>Every static of the engine and the game as a new process has it, taken before the first run.</summary>
        static void TakeInitialStatics()
        {
            var types = ScriptAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => t != typeof(Host) && !t.IsGenericTypeDefinition && !t.IsInterface).ToList();
            foreach (var t in types)
                try { RuntimeHelpers.RunClassConstructor(t.TypeHandle); } catch (Exception) { }
            // One map for all fields, so statics that share an object (a table and the lookup that
            // holds it) still share its copy.
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            initialStatics = types
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsLiteral && !f.IsInitOnly)
                .Select(f => (f, Copy(f.GetValue(null), copies)))
                .ToList();
        }

        /// <summary>A new run in the same process: every static back to a copy of its initial value.</summary>
        static void ResetStatics()
        {
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var (field, value) in initialStatics) field.SetValue(null, Copy(value, copies));
        }

        /// <summary>
        /// A copy of an initial value: collections and the game's own objects are copied, the
        /// framework's other objects (writers, clients, clocks) and delegates are shared.
        /// </summary>
        static object Copy(object v, Dictionary<object, object> copies)
        {
            if (v == null || v is string || v is Delegate || v is System.Type || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            if (copies.TryGetValue(v, out var done)) return done;
            var t = v.GetType();
            if (v is Array a)
            {
                var na = (Array)a.Clone();
                copies[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), copies), i);
                return na;
            }
            if ((t.Namespace ?? "").StartsWith("System"))
            {
                if (!(v is System.Collections.IEnumerable e) || t.GetConstructor(System.Type.EmptyTypes) == null) return v;
                var empty = Activator.CreateInstance(t);
                copies[v] = empty;
                if (v is System.Collections.IDictionary d)
                    foreach (System.Collections.DictionaryEntry kv in d) ((System.Collections.IDictionary)empty).Add(Copy(kv.Key, copies), Copy(kv.Value, copies));
                else if (v is System.Collections.IList l)
                    foreach (var item in l) ((System.Collections.IList)empty).Add(Copy(item, copies));
                else if (e.GetEnumerator().MoveNext())
                {
                    var add = t.GetMethod("Add") ?? t.GetMethod("Enqueue") ?? t.GetMethod("Push");
                    if (add == null) return copies[v] = v;
                    foreach (var item in e) add.Invoke(empty, new[] { Copy(item, copies) });
                }
                return empty;
            }
            if (t.IsValueType) return v;
            var n = RuntimeHelpers.GetUninitializedObject(t);
            copies[v] = n;
            for (var bt = t; bt != null; bt = bt.BaseType)
                foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(n, Copy(f.GetValue(v), copies));
            return n;
        }

        /// <summary>
        /// Builds a scene object written in the asset format (one GameObject, or an array of them)
        /// into the active scene, as a scene holding it would load it.
        /// </summary>
        public static GameObject Spawn(string json) => AssetFile.BuildInScene(Newtonsoft.Json.Linq.JToken.Parse(json))[0];

        // ---- frames ----

        /// <summary>One frame, paced to the target frame rate (60 by default).</summary>
        public void Frame()
        {
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double wait = lastFrame + 1.0 / rate - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            lastFrame = clock.Elapsed.TotalSeconds;
            Engine.Frame();
        }

        public void Wait(float seconds)
        {
            double until = clock.Elapsed.TotalSeconds + seconds;
            do Frame(); while (clock.Elapsed.TotalSeconds < until && !Quitting);
        }

        /// <summary>
        /// Loading, or input not yet taken. An async method still running counts while async
        /// methods keep starting or ending (one left waiting for the player for seconds does not).
        /// </summary>
        static bool Busy => UnityWebRequest.Pending > 0 || SceneManager.Busy
                            || Engine.HostInput.Count > 0 || !Input.Idle
                            || Engine.Context.Operations > 0 && (DateTime.Now - Engine.Context.LastOperation).TotalSeconds < 3;

        /// <summary>
        /// Runs frames until, for QuietTime, nothing has been loading or waiting on input and the
        /// screen has not changed (its texts and items, and the fading of its canvas groups).
        /// </summary>
        public bool Settle()
        {
            double start = clock.Elapsed.TotalSeconds, quietSince = start;
            string last = null;
            Frame();
            while (!Quitting)
            {
                double now = clock.Elapsed.TotalSeconds;
                string signature = Signature();
                if (Busy || signature != last) quietSince = now;
                // A continuation posted for the next frame holds the return but not the quiet time:
                // a loop that polls every few milliseconds (subtitles following a video) posts one
                // at nearly every frame.
                else if (now - quietSince >= QuietTime && Engine.Context.Pending == 0) return true;
                last = signature;
                if (now - start > SettleTimeout) return false;
                Frame();
            }
            return true;
        }

        /// <summary>
        /// What settling watches: the screen with its numbers masked (a countdown ticking or a
        /// video's progress bar moving is not loading) and the alpha of the canvas groups (a fade is).
        /// </summary>
        string Signature()
        {
            var shown = items;
            string text = Regex.Replace(Screen(), @"[0-9]+([.,][0-9]+)?", "#");
            items = shown;
            var alphas = SceneData.AllObjects(false).Select(g => g.GetComponent<CanvasGroup>())
                .Where(g => g != null && g.enabled).Select(g => Math.Round(g.alpha, 2));
            return text + string.Join(",", alphas);
        }

        // ---- the screen ----

        enum Kind { Button, Toggle, Input, Dropdown, Slider, Link, Clickable, Draggable, DropZone, Zone, Object3D }

        sealed class Item
        {
            public Kind kind;
            public GameObject go;
            public Component control;
            public string label;
            public int link = -1;
            public bool enabled = true;
        }

        /// <summary>The visible texts and the numbered things the player can act on, back to front.</summary>
        public string Screen()
        {
            items = new List<Item>();
            var lines = new List<string>();
            var blocks = new List<(int order, int index, GameObject root)>();
            int n = 0;
            foreach (var root in SceneData.AllRoots())
                CollectBlocks(root, blocks, ref n);
            foreach (var (_, _, root) in blocks.OrderBy(b => b.order).ThenBy(b => b.index))
                Walk(root, root, lines);
            return lines.Count == 0 ? "(nothing visible)" : string.Join("\n", lines);
        }

        /// <summary>Each canvas that sorts itself starts a block; what is outside any canvas comes first.</summary>
        static void CollectBlocks(GameObject go, List<(int, int, GameObject)> blocks, ref int n)
        {
            if (!go.activeInHierarchy) return;
            var canvas = go.GetComponent<Canvas>();
            bool starts = go.transform.parent == null || canvas != null && canvas.overrideSorting;
            if (starts) blocks.Add((canvas != null ? canvas.sortingOrder : go.GetComponentInParent<Canvas>() != null ? 0 : int.MinValue, n++, go));
            foreach (Transform c in go.transform) CollectBlocks(c.gameObject, blocks, ref n);
        }

        static bool StartsBlock(GameObject go)
        {
            var canvas = go.GetComponent<Canvas>();
            return go.transform.parent == null || canvas != null && canvas.overrideSorting;
        }

        /// <summary>
        /// Visible: active, canvases enabled, the canvas groups' alpha above zero, and no animator
        /// told to hide it (its "Show", "Shown" or "Active" flag set false: the game's panels slide
        /// or fade out through those animations, which the stand-in does not play).
        /// </summary>
        static bool Visible(GameObject go)
        {
            if (!go.activeInHierarchy) return false;
            for (var t = go.transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && !c.enabled) return false;
                var anim = t.GetComponent<Animator>();
                if (anim != null && (anim.IsSetFalse("Show") || anim.IsSetFalse("Shown") || anim.IsSetFalse("Active"))) return false;
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (g.alpha <= 0.01f) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }

        /// <summary>Can take the pointer: no canvas group above forbids raycasts or interaction.</summary>
        static bool Reachable(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.blocksRaycasts || !g.interactable) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }

        /// <summary>Lists go and what is below it; below an item its texts are its label and are not repeated.</summary>
        void Walk(GameObject go, GameObject blockRoot, List<string> lines, bool inItem = false)
        {
            if (go != blockRoot && StartsBlock(go)) return;
            if (!Visible(go)) return;
            var item = Classify(go);
            if (item != null)
            {
                AddItem(item, lines);
                if (item.kind == Kind.Button || item.kind == Kind.Toggle || item.kind == Kind.Input || item.kind == Kind.Dropdown || item.kind == Kind.Slider)
                    return;
                inItem = true;
            }
            var raw = go.GetComponent<RawImage>();
            if (raw != null && raw.enabled && raw.texture != null && raw.texture.name.Length > 0)
                lines.Add("(image: " + raw.texture.name + ")");
            var text = TextOf(go);
            if (text != null)
            {
                string plain = Plain(text);
                if (plain.Length > 0 && !inItem) lines.Add(plain);
                var tmp = go.GetComponent<TMP_Text>();
                if (tmp != null && tmp.textInfo.linkCount > 0
                    && (ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) != null || ExecuteEvents.GetEventHandler<IPointerDownHandler>(go) != null))
                {
                    var info = tmp.textInfo.linkInfo;
                    for (int i = 0; i < info.Length; i++)
                        AddItem(new Item { kind = Kind.Link, go = go, control = tmp, link = i, label = Plain(info[i].GetLinkText()) }, lines);
                }
            }
            foreach (var c in InReadingOrder(go.transform)) Walk(c.gameObject, blockRoot, lines, inItem);
        }

        /// <summary>
        /// Children as the eye reads them: top to bottom, then left to right (world position to the
        /// pixel); children at the same place keep their sibling order. A dragged panel is put last
        /// among its siblings (so it is drawn on top) but is read where it sits.
        /// </summary>
        static IEnumerable<Transform> InReadingOrder(Transform t) =>
            t.Cast<Transform>().Select((c, i) => (c, i, p: c.position))
             .OrderBy(x => -Math.Round(x.p.y)).ThenBy(x => Math.Round(x.p.x)).ThenBy(x => x.i).Select(x => x.c);

        void AddItem(Item item, List<string> lines)
        {
            if (item.kind != Kind.Object3D && !Reachable(item.go)) item.enabled = false;
            // A blocked control that shows no text (a full-screen catcher, an icon) is left out.
            if (!item.enabled && item.kind == Kind.Button && !GameObject.Descendants(item.go, false).Any(g => Visible(g) && !string.IsNullOrEmpty(TextOf(g)))) return;
            items.Add(item);
            string kind = item.kind.ToString().ToLowerInvariant();
            string line = $"[{items.Count}] {kind}";
            switch (item.control)
            {
                case Toggle t: line += (t.isOn ? " [x]" : " [ ]") + Quote(item.label); break;
                case TMP_InputField f: line += Quote(item.label) + ":" + Quote(f.contentType == TMP_InputField.ContentType.Password ? new string('*', f.text.Length) : f.text); break;
                case InputField f: line += Quote(item.label) + ":" + Quote(f.contentType == InputField.ContentType.Password ? new string('*', f.text.Length) : f.text); break;
                case TMP_Dropdown d: line += Quote(d.value < d.options.Count ? d.options[d.value].text : "") + " (" + string.Join(" | ", d.options.Select(o => o.text)) + ")"; break;
                case Dropdown d: line += Quote(d.value < d.options.Count ? d.options[d.value].text : "") + " (" + string.Join(" | ", d.options.Select(o => o.text)) + ")"; break;
                case Slider s: line += $" {s.value:0.##} ({s.minValue:0.##}..{s.maxValue:0.##})"; break;
                default: line += Quote(item.label); break;
            }
            if (item.control is Selectable sel && !sel.IsInteractable() || !item.enabled) line += " (disabled)";
            lines.Add(line);
        }

        static string Quote(string s) => " \"" + s + "\"";

        /// <summary>What the player can do with this object, if anything.</summary>
        static Item Classify(GameObject go)
        {
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is Behaviour b && !b.enabled) continue;
                switch (c)
                {
                    case Button _: return new Item { kind = Kind.Button, go = go, control = c, label = Label(go) };
                    case Toggle _: return new Item { kind = Kind.Toggle, go = go, control = c, label = Label(go) };
                    case TMP_InputField f: return new Item { kind = Kind.Input, go = go, control = c, label = Plain(TextOf(f.placeholder?.gameObject) ?? go.name) };
                    case InputField f: return new Item { kind = Kind.Input, go = go, control = c, label = Plain(TextOf(f.placeholder?.gameObject) ?? go.name) };
                    case TMP_Dropdown _: case Dropdown _: return new Item { kind = Kind.Dropdown, go = go, control = c, label = go.name };
                    case Slider _: return new Item { kind = Kind.Slider, go = go, control = c, label = go.name };
                }
            }
            var comps = go.GetComponents<Component>().Where(c => !(c is Behaviour b) || b.enabled).ToArray();
            // Unity's input module drags the first IDragHandler up from the pressed object.
            if (comps.Any(c => c is IDragHandler && !(c is ScrollRect))) return new Item { kind = Kind.Draggable, go = go, label = Label(go) };
            if (comps.Any(c => c is IDropHandler)) return new Item { kind = Kind.DropZone, go = go, label = Label(go) };
            if (comps.Any(c => (c is IPointerClickHandler || c is IPointerDownHandler) && !(c is Selectable)) && go.GetComponent<TMP_Text>() == null)
                return new Item { kind = Kind.Clickable, go = go, label = Label(go) };
            // An area that only reacts to the pointer coming over it and leaving it (a hover zone).
            if (comps.Any(c => (c is IPointerEnterHandler || c is IPointerExitHandler) && !(c is Selectable)) && go.GetComponent<TMP_Text>() == null)
                return new Item { kind = Kind.Zone, go = go, label = Label(go) };
            if (go.GetComponentInParent<Canvas>() == null && comps.Any(c => c is MonoBehaviour
                    && (Engine.FindMethod(c.GetType(), "OnMouseOver") != null || Engine.FindMethod(c.GetType(), "OnMouseDown") != null)))
                return new Item { kind = Kind.Object3D, go = go, label = go.name };
            return null;
        }

        static string TextOf(GameObject go)
        {
            if (go == null) return null;
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null && tmp.enabled) return tmp.text;
            var txt = go.GetComponent<Text>();
            if (txt != null && txt.enabled) return txt.text;
            return null;
        }

        /// <summary>The visible texts under a control, or its name when it shows none.</summary>
        static string Label(GameObject go)
        {
            var parts = GameObject.Descendants(go, false).Where(Visible).Select(TextOf).Where(t => t != null).Select(Plain).Where(t => t.Length > 0);
            string label = string.Join(" ", parts);
            if (label.Length > 0) return label;
            // No text: the name of the picture it shows, if it has one (a downloaded texture is
            // named after its address).
            string picture = GameObject.Descendants(go, false).Where(Visible).Select(PictureOf).FirstOrDefault(n => !string.IsNullOrEmpty(n));
            return picture ?? go.name.Replace("(Clone)", "");
        }

        static string PictureOf(GameObject go)
        {
            var img = go.GetComponent<Image>();
            if (img != null && img.enabled && img.sprite != null) return img.sprite.name;
            var raw = go.GetComponent<RawImage>();
            if (raw != null && raw.enabled && raw.texture != null) return raw.texture.name;
            return null;
        }

        static readonly Regex tags = new Regex("<[^>]*>");
        static string Plain(string s) => Regex.Replace(tags.Replace(s ?? "", ""), @"\s*\n\s*", " / ").Trim();

        // ---- commands ----

        /// <summary>Runs one command, lets the game settle, and returns what it prints.</summary>
        public string Do(string command)
        {
            command = command.Trim();
            if (command.Length == 0 || command.StartsWith("#")) return "";
            string verb = command.Split(' ')[0].ToLowerInvariant();
            string rest = command.Substring(verb.Length).Trim();
            try
            {
                switch (verb)
                {
                    case "screen": Settle(); return Screen();
                    case "click": Click(Find(rest)); break;
                    case "type":
                        {
                            var (target, value) = Split(rest);
                            Type(Find(target), value);
                            break;
                        }
                    case "choose":
                        {
                            var (target, value) = Split(rest);
                            Choose(Find(target), value);
                            break;
                        }
                    case "drag":
                        {
                            var (from, to) = Split(rest);
                            Drag(Find(from), Find(to));
                            break;
                        }
                    case "key": foreach (var keys in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)) Key(keys, 0); break;
                    case "hold":
                        {
                            var (keys, seconds) = Split(rest);
                            Key(keys, float.Parse(seconds, System.Globalization.CultureInfo.InvariantCulture));
                            break;
                        }
                    case "wait": Wait(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); return "";
                    case "quit": Application.Quit(); return "";
                    default: return "unknown command: " + verb;
                }
            }
            catch (HostException e) { return e.Message; }
            Settle();
            return "";
        }

        sealed class HostException : Exception { public HostException(string m) : base(m) { } }

        /// <summary>"3 rest", "\"Se connecter\" rest" or "word rest".</summary>
        static (string, string) Split(string s)
        {
            s = s.Trim();
            if (s.StartsWith("\""))
            {
                int end = s.IndexOf('"', 1);
                if (end > 0) return (s.Substring(0, end + 1), s.Substring(end + 1).Trim());
            }
            int sp = s.IndexOf(' ');
            return sp < 0 ? (s, "") : (s.Substring(0, sp), s.Substring(sp + 1));
        }

        /// <summary>An item by its number on the last screen, or by its label (exact first, then a part of it).</summary>
        Item Find(string what)
        {
            what = what.Trim().Trim('"');
            bool byNumber = int.TryParse(what, out int n);
            if (!byNumber || items.Count == 0) Screen();
            if (byNumber)
            {
                if (n < 1 || n > items.Count) throw new HostException($"no item {n} on the screen");
                return items[n - 1];
            }
            var found = items.FirstOrDefault(i => string.Equals(i.label, what, StringComparison.OrdinalIgnoreCase))
                     ?? items.FirstOrDefault(i => i.label != null && i.label.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
            return found ?? throw new HostException($"nothing called \"{what}\" on the screen");
        }

        static Vector2 PositionOf(GameObject go) => go.transform.position;

        PointerEventData Pointer(GameObject go) => new PointerEventData(EventSystem.current)
        {
            position = PositionOf(go), pressPosition = PositionOf(go), button = PointerEventData.InputButton.Left,
            pointerEnter = go, pointerPress = go, rawPointerPress = go,
            pointerCurrentRaycast = new RaycastResult { gameObject = go, screenPosition = PositionOf(go) },
            pointerPressRaycast = new RaycastResult { gameObject = go, screenPosition = PositionOf(go) },
        };

        /// <summary>Runs on the next frame, after input is read.</summary>
        void OnNextFrame(Action a)
        {
            Engine.HostInput.Add(a);
            Frame();
        }

        void Click(Item item)
        {
            if (!item.enabled) throw new HostException($"item \"{item.label}\" is disabled");
            var go = item.go;
            if (item.kind == Kind.Object3D) { Click3D(go); return; }
            var data = Pointer(go);
            Input.mousePosition = data.position;
            OnNextFrame(() =>
            {
                EventSystem.PointerOverUI = true;
                Input.Press(new[] { KeyCode.Mouse0 }, 0);
                if (item.kind == Kind.Link) TMP_TextUtilities.PointedLink = item.link;
                MoveOver(go, data);
                var down = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
                if (down == null && EventSystem.current.currentSelectedGameObject != go)
                    EventSystem.current.SetSelectedGameObject(ExecuteEvents.GetEventHandler<ISelectHandler>(go));
            });
            OnNextFrame(() =>
            {
                ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
                TMP_TextUtilities.PointedLink = -1;
                EventSystem.PointerOverUI = false;
            });
        }

        /// <summary>A scene object: the pointer comes over it, presses and releases, then leaves.</summary>
        void Click3D(GameObject go)
        {
            void Send(string m) { foreach (var c in go.GetComponents<MonoBehaviour>()) if (c.isActiveAndEnabled) Engine.CallMethod(c, m, null); }
            OnNextFrame(() => { Send("OnMouseEnter"); Send("OnMouseOver"); });
            OnNextFrame(() => { Input.Press(new[] { KeyCode.Mouse0 }, 0); Send("OnMouseOver"); Send("OnMouseDown"); });
            OnNextFrame(() => { Send("OnMouseOver"); Send("OnMouseUp"); Send("OnMouseUpAsButton"); });
            OnNextFrame(() => { Send("OnMouseOver"); });
            OnNextFrame(() => Send("OnMouseExit"));
        }

        /// <summary>The objects under the pointer, from the one it is over up to the root.</summary>
        List<GameObject> hovered = new List<GameObject>();

        /// <summary>
        /// The pointer comes over go, as Unity's input module handles it: pointer exit on each
        /// object it leaves, then pointer enter on each object it comes over (go and its parents
        /// that were not already under the pointer).
        /// </summary>
        void MoveOver(GameObject go, PointerEventData data)
        {
            var chain = new List<GameObject>();
            for (var t = go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            foreach (var old in hovered)
                if (old != null && !chain.Contains(old)) ExecuteEvents.Execute(old, data, ExecuteEvents.pointerExitHandler);
            data.pointerEnter = go;
            foreach (var g in chain)
                if (!hovered.Contains(g)) ExecuteEvents.Execute(g, data, ExecuteEvents.pointerEnterHandler);
            hovered = chain;
        }

        void Type(Item item, string value)
        {
            if (!item.enabled) throw new HostException($"item is disabled");
            value = value.Trim();
            if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\"")) value = value.Substring(1, value.Length - 2);
            switch (item.control)
            {
                case TMP_InputField f:
                    OnNextFrame(() => { EventSystem.current.SetSelectedGameObject(f.gameObject); f.text = value; });
                    break;
                case InputField f:
                    OnNextFrame(() => { EventSystem.current.SetSelectedGameObject(f.gameObject); f.text = value; });
                    break;
                case Slider s:
                    OnNextFrame(() => s.value = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                default: throw new HostException("not an input");
            }
        }

        void Choose(Item item, string option)
        {
            option = option.Trim().Trim('"');
            List<string> names = item.control is TMP_Dropdown td ? td.options.Select(o => o.text).ToList()
                : item.control is Dropdown d ? d.options.Select(o => o.text).ToList()
                : throw new HostException("not a dropdown");
            int index = names.FindIndex(o => string.Equals(o, option, StringComparison.OrdinalIgnoreCase));
            if (index < 0) index = names.FindIndex(o => o != null && o.IndexOf(option, StringComparison.OrdinalIgnoreCase) >= 0);
            if (index < 0) throw new HostException($"no option \"{option}\"");
            OnNextFrame(() =>
            {
                if (item.control is TMP_Dropdown t) t.value = index;
                else ((Dropdown)item.control).value = index;
            });
        }

        /// <summary>
        /// Presses on the source, moves to the target over frames (at least 4, at most 20 pixels a
        /// frame), drops there and releases. As a hand does, it lets go a little past the target's
        /// centre in the direction of the drag, still over the target (halfway from its centre to
        /// its edge): games that reorder by positions swap a held item with another once it has
        /// passed that one's centre.
        /// </summary>
        void Drag(Item from, Item to)
        {
            var source = ExecuteEvents.GetEventHandler<IDragHandler>(from.go) ?? from.go;
            var data = Pointer(source);
            data.pointerDrag = source;
            Vector2 a = PositionOf(from.go), b = PastCentre(a, PositionOf(to.go), to.go);
            int steps = Mathf.Clamp(Mathf.CeilToInt(Vector2.Distance(a, b) / 20f), 4, 120);
            OnNextFrame(() =>
            {
                EventSystem.PointerOverUI = true;
                Input.mousePosition = a;
                Input.Press(new[] { KeyCode.Mouse0 }, 0.2f);
                MoveOver(from.go, data);
                // As in Unity, the press goes to the object under the pointer (and up its parents);
                // the drag events go to the drag handler, which may be a parent (a ScrollRect).
                ExecuteEvents.ExecuteHierarchy(from.go, data, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute<IInitializePotentialDragHandler>(source, data, (h, d) => h.OnInitializePotentialDrag((PointerEventData)d));
                data.dragging = true;
                ExecuteEvents.Execute(source, data, ExecuteEvents.beginDragHandler);
            });
            for (int i = 1; i <= steps; i++)
            {
                Vector2 p = Vector2.Lerp(a, b, i / (float)steps);
                bool arrived = i == steps;
                OnNextFrame(() =>
                {
                    // The pointer leaves the source and comes over the target on the last move.
                    if (arrived) MoveOver(to.go, data);
                    data.delta = p - data.position;
                    data.position = p;
                    Input.mousePosition = p;
                    data.pointerCurrentRaycast = new RaycastResult { gameObject = to.go, screenPosition = p };
                    ExecuteEvents.Execute(source, data, ExecuteEvents.dragHandler);
                });
            }
            OnNextFrame(() =>
            {
                ExecuteEvents.ExecuteHierarchy(to.go, data, ExecuteEvents.dropHandler);
                data.dragging = false;
                ExecuteEvents.Execute(source, data, ExecuteEvents.endDragHandler);
                ExecuteEvents.ExecuteHierarchy(from.go, data, ExecuteEvents.pointerUpHandler);
                EventSystem.PointerOverUI = false;
            });
        }

        static Vector2 PastCentre(Vector2 a, Vector2 b, GameObject target)
        {
            Vector2 d = b - a;
            if (d.magnitude < 0.001f || !(target.transform is RectTransform rt)) return b;
            d /= d.magnitude;
            Vector2 half = Vector2.Scale(rt.rect.size, rt.lossyScale) / 2;
            float tx = Math.Abs(d.x) > 1e-4f ? Math.Abs(half.x / d.x) : float.MaxValue;
            float ty = Math.Abs(d.y) > 1e-4f ? Math.Abs(half.y / d.y) : float.MaxValue;
            return b + d * (Math.Min(tx, ty) / 2);
        }

        /// <summary>
        /// Keys pressed together ("LeftShift+Tab"); Return submits the focused input field. The key
        /// command takes several of these, pressed one after the other ("key G A R D").
        /// </summary>
        void Key(string keys, float seconds)
        {
            var codes = keys.Split('+').Select(k => Enum.TryParse(k.Trim(), true, out KeyCode c) ? c : throw new HostException("unknown key " + k)).ToArray();
            OnNextFrame(() =>
            {
                Input.Press(codes, seconds);
                var selected = EventSystem.current.currentSelectedGameObject;
                if (selected != null && (codes.Contains(KeyCode.Return) || codes.Contains(KeyCode.KeypadEnter)))
                {
                    var f = selected.GetComponent<TMP_InputField>();
                    var g = selected.GetComponent<InputField>();
                    if (f != null) { f.onSubmit.Invoke(f.text); EventSystem.current.SetSelectedGameObject(null); }
                    else if (g != null) { g.onSubmit.Invoke(g.text); EventSystem.current.SetSelectedGameObject(null); }
                    else ExecuteEvents.Execute(selected, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
                }
            });
            if (seconds > 0) Wait(seconds);
        }

        /// <summary>
        /// Reads commands a line at a time while the frames run. Ends on quit, or at the end of the
        /// input, where the program stops at once as a killed process does: the game's own quit
        /// handlers do not run.
        /// </summary>
        public void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            Settle();
            while (!Quitting)
            {
                if (lines.TryTake(out var line))
                {
                    string reply = Do(line);
                    if (reply.Length > 0) { Out.WriteLine(reply); Out.Flush(); }
                }
                else if (lines.IsCompleted) break;
                else Frame();
            }
            Frame();
        }
    }
}
