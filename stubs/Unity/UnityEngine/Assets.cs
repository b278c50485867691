// Stand-in for the Unity engine's asset side: serialized fields and their defaults, prefabs and
// scenes read from Assets/**/*.json (the plain format of DESIGN.md), Resources.Load, blank
// placeholders for art that has no file, and Instantiate's cloning with references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>Which fields Unity serializes, their defaults, and how a JSON value is read into one.</summary>
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (IsSerialized(f)) list.Add(f);
                return fieldCache[type] = list.ToArray();
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        internal static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // An array of Lists passes this check, and so do a List of Lists or a List of arrays
            // on the next line, so such fields are read and cloned as serialized; Unity does not
            // serialize these nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            // Abstract and interface field types that do not derive from Object are never treated
            // as serialized here, even under SerializeReference, which Unity uses to serialize
            // exactly such fields.
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return false;
            return t.IsSerializable && !(t.Namespace ?? "").StartsWith("System");
        }

        /// <summary>Unity's deserialized defaults: strings "", arrays and lists empty, serializable classes and events created.</summary>
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (depth > 6) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (f.GetValue(obj) != null) continue;
                Type t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null && f.GetCustomAttribute<SerializeReference>() == null)
                {
                    v = Activator.CreateInstance(t, true);
                    ApplyDefaults(v, depth + 1);
                }
                if (v != null) f.SetValue(obj, v);
            }
        }

        internal static FieldInfo FindField(Type type, string name)
        {
            var fs = Fields(type);
            return fs.FirstOrDefault(f => f.Name == name)
                ?? fs.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? fs.FirstOrDefault(f => string.Equals(f.Name, "m_" + name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Sets each JSON property on a field, or else on a public settable property of that name.</summary>
        internal static void Populate(object target, JObject values, AssetFile file)
        {
            var props = new List<(PropertyInfo, JToken)>();
            foreach (var kv in values)
            {
                var f = FindField(target.GetType(), kv.Key);
                if (f != null)
                {
                    object current = f.GetValue(target);
                    if (current != null && kv.Value is JObject jo && !f.FieldType.IsValueType && !typeof(Object).IsAssignableFrom(f.FieldType) && !(current is UnityEventBase))
                        Populate(current, jo, file);
                    else
                        Read(kv.Value, f.FieldType, file, v => f.SetValue(target, v));
                    continue;
                }
                var p = target.GetType().GetProperty(kv.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (p != null && p.CanWrite) props.Add((p, kv.Value));
                else Debug.LogWarning($"Asset {file?.path}: no field '{kv.Key}' on {target.GetType().Name}");
            }
            foreach (var (p, tok) in props) Read(tok, p.PropertyType, file, v => p.SetValue(target, v));
        }

        internal static object Read(JToken tok, Type t, AssetFile file) { object r = null; Read(tok, t, file, v => r = v); return r; }

        /// <summary>Reads a value by the field's type; references are set once the whole file is built.</summary>
        internal static void Read(JToken tok, Type t, AssetFile file, Action<object> set)
        {
            if (tok == null || tok.Type == JTokenType.Null) { set(t.IsValueType ? Activator.CreateInstance(t) : null); return; }
            if (typeof(Object).IsAssignableFrom(t) || t.IsInterface)
            {
                string path = tok.ToString();
                if (file == null) set(AssetFile.LoadAsset(path, t));
                else file.Defer(() => set(file.Resolve(path, t)));
                return;
            }
            if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Rect) || t == typeof(Color) || t == typeof(Color32))
            {
                set(ReadStruct(tok, t));
                return;
            }
            if (t.IsEnum)
            {
                set(tok.Type == JTokenType.String ? Enum.Parse(t, tok.ToString(), true) : Enum.ToObject(t, tok.Value<long>()));
                return;
            }
            if (t.IsPrimitive || t == typeof(string) || t == typeof(decimal)) { set(tok.ToObject(t)); return; }
            if (typeof(UnityEventBase).IsAssignableFrom(t))
            {
                var ev = (UnityEventBase)Activator.CreateInstance(t);
                foreach (JObject call in tok is JArray a ? a.Children<JObject>().ToArray() : new[] { (JObject)tok })
                {
                    var pc = new PersistentCall { method = (string)call["method"], argument = call["argument"] ?? call["arg"] };
                    ev.m_PersistentCalls.Add(pc);
                    Read(call["target"], typeof(Object), file, v => pc.target = (Object)v);
                }
                set(ev);
                return;
            }
            Type elem = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            if (elem != null)
            {
                var items = tok is JArray arr ? arr.ToList() : new List<JToken> { tok };
                IList list = t.IsArray ? Array.CreateInstance(elem, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    if (!t.IsArray) list.Add(elem.IsValueType ? Activator.CreateInstance(elem) : null);
                    int k = i;
                    Read(items[i], elem, file, v => list[k] = v);
                }
                set(list);
                return;
            }
            if (tok is JObject obj)
            {
                object inst = Activator.CreateInstance(t, true);
                ApplyDefaults(inst);
                if (t.IsValueType)
                {
                    // A struct is boxed: fields are set on the box, which is handed on once the file is built.
                    Populate(inst, obj, file);
                    if (file == null) set(inst); else file.Defer(() => set(inst));
                }
                else { Populate(inst, obj, file); set(inst); }
                return;
            }
            set(tok.ToObject(t));
        }

        static object ReadStruct(JToken tok, Type t)
        {
            if (t == typeof(Color) || t == typeof(Color32))
            {
                Color c = Color.white;
                if (tok.Type == JTokenType.String) ColorUtility.TryParseHtmlString(tok.ToString(), out c);
                else if (tok is JArray ca) c = new Color((float)ca[0], (float)ca[1], (float)ca[2], ca.Count > 3 ? (float)ca[3] : 1);
                else c = new Color((float?)tok["r"] ?? 0, (float?)tok["g"] ?? 0, (float?)tok["b"] ?? 0, (float?)tok["a"] ?? 1);
                return t == typeof(Color) ? c : (object)(Color32)c;
            }
            float[] v = tok is JArray a ? a.Select(x => (float)x).ToArray()
                : new[] { "x", "y", "z", "w" }.Where(k => tok[k] != null).Select(k => (float)tok[k]).ToArray();
            float g(int i) => i < v.Length ? v[i] : 0;
            if (t == typeof(Vector2)) return new Vector2(g(0), g(1));
            if (t == typeof(Vector3)) return new Vector3(g(0), g(1), g(2));
            if (t == typeof(Vector4)) return new Vector4(g(0), g(1), g(2), g(3));
            if (t == typeof(Rect)) return tok is JArray ? new Rect(g(0), g(1), g(2), g(3)) : tok.ToObject<Rect>();
            return v.Length == 3 ? Quaternion.Euler(g(0), g(1), g(2)) : new Quaternion(g(0), g(1), g(2), v.Length > 3 ? g(3) : 1);
        }
    }

    /// <summary>A scene or prefab file: a tree of GameObjects with their components.</summary>
    internal sealed class AssetFile
    {
        internal readonly string path;
        readonly List<GameObject> roots = new List<GameObject>();
        readonly List<Action> deferred = new List<Action>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static Dictionary<string, Object> assetCache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        AssetFile(string path) { this.path = path; }

        internal void Defer(Action a) => deferred.Add(a);

        internal static string AssetsFolder => Path.Combine(Application.projectRoot, "Assets");

        /// <summary>Finds Assets/&lt;path&gt;&lt;extension&gt; (a folder when the extension is "") ignoring case, as Unity's asset paths do.</summary>
        internal static string FindFile(string assetPath, string extension = ".json")
        {
            string full = Path.Combine(AssetsFolder, assetPath + extension);
            if (File.Exists(full) || extension == "" && Directory.Exists(full)) return full;
            string dir = AssetsFolder;
            string[] parts = (assetPath + extension).Split('/', '\\');
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(dir)) return null;
                var entries = i == parts.Length - 1 && extension != "" ? Directory.GetFiles(dir) : Directory.GetFileSystemEntries(dir);
                string match = entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase));
                if (match == null) return null;
                dir = match;
            }
            return dir;
        }

        internal static List<GameObject> LoadScene(string name, SceneData scene)
        {
            string file = FindFile("Scenes/" + name);
            if (file == null) return new List<GameObject>();
            var af = new AssetFile("Scenes/" + name);
            JToken tok = JToken.Parse(File.ReadAllText(file));
            foreach (JObject o in (tok as JArray ?? (JArray)tok["roots"]).Children<JObject>())
                af.roots.Add(af.Build(o, false));
            af.Finish();
            foreach (var r in af.roots) SceneData.AddRoot(r, scene);
            return af.roots;
        }

        /// <summary>Builds objects written in the scene format into the active scene, as a scene load does.</summary>
        internal static List<GameObject> BuildInScene(JToken tok)
        {
            var af = new AssetFile("(built)");
            foreach (JObject o in tok is JArray a ? a.Children<JObject>().ToArray() : new[] { (JObject)tok })
                af.roots.Add(af.Build(o, false));
            af.Finish();
            foreach (var r in af.roots) { SceneData.AddRoot(r, SceneData.Active); Engine.Awaken(r); }
            return af.roots;
        }

        /// <summary>Loads the asset at Assets/&lt;path&gt; (prefab or ScriptableObject), or a blank placeholder for art.</summary>
        internal static Object LoadAsset(string assetPath, Type type)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            Object asset;
            if (!assetCache.TryGetValue(assetPath, out asset))
            {
                string file = FindFile(assetPath);
                if (file != null)
                {
                    var af = new AssetFile(assetPath);
                    JObject o = JObject.Parse(File.ReadAllText(file));
                    if (o["fields"] != null && o["components"] == null)
                    {
                        var so = (ScriptableObject)Activator.CreateInstance(FindType((string)o["type"], typeof(ScriptableObject)), true);
                        so.name = Path.GetFileName(assetPath);
                        Serializer.ApplyDefaults(so);
                        assetCache[assetPath] = asset = so;
                        Serializer.Populate(so, (JObject)o["fields"], af);
                        af.Finish();
                        Engine.CallMethod(so, "Awake", null);
                        Engine.CallMethod(so, "OnEnable", null);
                    }
                    else
                    {
                        var go = af.Build(o, true);
                        af.roots.Add(go);
                        assetCache[assetPath] = asset = go;
                        af.Finish();
                    }
                }
                else if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
                         && !typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(Object) && !type.IsInterface)
                {
                    // Here a missing file for any type other than GameObject, Component,
                    // ScriptableObject, Object or an interface yields a cached blank placeholder
                    // from Art, where Unity's Resources.Load returns null for a path with no
                    // asset.
                    assetCache[assetPath] = asset = Art.Placeholder(type, assetPath);
                }
                else return null;
            }
            if (asset is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            if (asset is GameObject g2 && type.IsInterface) return g2.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        internal static IEnumerable<Object> Loaded() => assetCache.Values;

        /// <summary>
        /// An object of the file, or an instance of another prefab ("prefab": its asset path) whose
        /// name, active state, tag and component fields the file may override and to which it may
        /// add children.
        /// </summary>
        GameObject Build(JObject o, bool asset)
        {
            GameObject go;
            if (o["prefab"] != null)
            {
                go = Cloner.CloneUnplaced((GameObject)LoadAsset((string)o["prefab"], typeof(GameObject)), asset);
                if (o["name"] != null) go.name = (string)o["name"];
            }
            else go = new GameObject((string)o["name"] ?? "GameObject", false, asset);
            go.m_Active = (bool?)o["active"] ?? go.m_Active;
            go.tag = (string)o["tag"] ?? go.tag;
            go.layer = (int?)o["layer"] ?? go.layer;
            var pending = new List<(Component, JObject)>();
            if (o["components"] is JObject comps)
                foreach (var kv in comps)
                {
                    string typeName = kv.Key.Split('#')[0].Trim();
                    Type t = FindType(typeName, typeof(Component));
                    if (t == null) { Debug.LogError($"Asset {path}: unknown component type '{typeName}'"); continue; }
                    Component c;
                    if (typeof(Transform).IsAssignableFrom(t)) c = go.transform;
                    else if (o["prefab"] != null && go.GetComponent(t) != null) c = go.GetComponent(t);
                    else
                    {
                        c = (Component)Activator.CreateInstance(t, true);
                        Serializer.ApplyDefaults(c);
                        go.Attach(c);
                    }
                    pending.Add((c, kv.Value as JObject));
                }
            foreach (var c in go.components.ToArray())
                foreach (RequireComponent rc in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                        if (req != null && go.GetComponent(req) == null && !typeof(Transform).IsAssignableFrom(req))
                        {
                            var add = (Component)Activator.CreateInstance(req, true);
                            Serializer.ApplyDefaults(add);
                            go.Attach(add);
                        }
            foreach (var (c, values) in pending) if (values != null) Serializer.Populate(c, values, this);
            if (o["children"] is JArray children)
                foreach (JObject child in children.Children<JObject>())
                {
                    var cg = Build(child, asset);
                    cg.transform.m_Parent = go.transform;
                    go.transform.children.Add(cg.transform);
                }
            return go;
        }

        void Finish()
        {
            foreach (var a in deferred.ToArray()) a();
            deferred.Clear();
        }

        /// <summary>A reference: an asset path under Assets/, else the path of an object inside this file.</summary>
        internal Object Resolve(string refPath, Type type)
        {
            if (string.IsNullOrEmpty(refPath)) return null;
            if (FindFile(refPath) != null || !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && !type.IsInterface && type != typeof(Object))
                return LoadAsset(refPath, type);
            string[] parts = refPath.Split('/');
            GameObject found = null;
            foreach (var r in roots.Where(r => r.name == parts[0]))
            {
                var t = r.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null) { found = t.gameObject; break; }
            }
            if (found == null && roots.Count > 0) found = roots[0].transform.Find(refPath)?.gameObject;
            if (found == null)
            {
                Debug.LogWarning($"Asset {path}: no object at '{refPath}'");
                return null;
            }
            if (type == typeof(GameObject) || type == typeof(Object)) return found;
            return found.GetComponent(type);
        }

        internal static Type FindType(string name, Type baseType)
        {
            lock (typeCache)
            {
                if (typeCache.TryGetValue(name, out var t)) return t;
                var matches = AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                    .Where(x => baseType.IsAssignableFrom(x) && (x.FullName == name || x.Name == name))
                    .ToList();
                t = matches.FirstOrDefault(x => x.FullName == name) ?? (matches.Count == 1 ? matches[0] : null);
                if (t == null && matches.Count > 1)
                    Debug.LogError($"Type name '{name}' is ambiguous: {string.Join(", ", matches.Select(m => m.FullName))}");
                return typeCache[name] = t;
            }
        }
    }

    /// <summary>Instantiate: clones a tree with its serialized fields, references into the tree pointing at the clone.</summary>
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? at)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                foreach (var f in Serializer.Fields(so.GetType())) f.SetValue(copy, Copy(f.GetValue(so), new Dictionary<Object, Object>()));
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            // An original that is neither a GameObject, a Component nor a ScriptableObject, such
            // as a material or texture, comes back as the same object here, unlike Unity, which
            // returns a new copy.
            if (srcRoot == null) return original;
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneWithFields(srcRoot, map);
            root.name = srcRoot.name + "(Clone)";
            if (parent != null)
            {
                root.transform.m_Parent = parent;
                parent.children.Add(root.transform);
                // With worldPositionStays only the world position is carried over from the source,
                // whereas Unity also keeps the clone's world rotation and scale under the new
                // parent.
                if (worldPositionStays) root.transform.position = srcRoot.transform.position;
            }
            else SceneData.AddRoot(root, SceneData.Active);
            if (at.HasValue) { root.transform.position = at.Value.Item1; root.transform.rotation = at.Value.Item2; }
            Engine.Awaken(root);
            return map[original];
        }

        /// <summary>A copy of a prefab's tree, in no scene, for a file that holds an instance of it.</summary>
        internal static GameObject CloneUnplaced(GameObject prefab, bool asset)
        {
            GameObject root = CloneWithFields(prefab, new Dictionary<Object, Object>());
            foreach (var g in GameObject.Descendants(root, true)) g.isAsset = asset;
            return root;
        }

        /// <summary>The tree copied, then its components' serialized fields, references into the tree remapped.</summary>
        static GameObject CloneWithFields(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject root = CloneTree(src, map);
            foreach (var kv in map.ToArray())
                if (kv.Key is Component sc)
                    foreach (var f in Serializer.Fields(sc.GetType()))
                        f.SetValue(kv.Value, Copy(f.GetValue(sc), map));
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            go.m_Active = src.m_Active;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cg = CloneTree(child.go, map);
                cg.transform.m_Parent = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    {
                        var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                        return na;
                    }
                case IList l when v.GetType().IsGenericType:
                    {
                        var nl = (IList)Activator.CreateInstance(v.GetType());
                        foreach (var item in l) nl.Add(Copy(item, map));
                        return nl;
                    }
                case PersistentCall pc: return new PersistentCall { target = (Object)Copy(pc.target, map), method = pc.method, argument = pc.argument };
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (!t.IsSerializable) return v;
            object n = t.IsValueType ? v : Activator.CreateInstance(t, true);
            foreach (var f in Serializer.Fields(t)) f.SetValue(n, Copy(f.GetValue(v), map));
            return n;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Only the single folder Assets/Resources is searched here, while Unity looks in every
        /// folder named Resources anywhere under Assets.
        /// </summary>
        public static Object Load(string path, Type type) => AssetFile.LoadAsset("Resources/" + path, type);
        public static T Load<T>(string path) where T : Object => (T)AssetFile.LoadAsset("Resources/" + path, typeof(T));
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = AssetFile.FindFile("Resources/" + path, "");
            if (dir == null || !Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir)
                .Select(f => Load<T>((path.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(f)).TrimStart('/')))
                .Where(x => x != null).Distinct().ToArray();
        }
        internal static IEnumerable<Object> LoadedAssets() => AssetFile.Loaded();
    }
}
