// Stand-in for UnityEngine.Events: UnityEvent with the persistent calls that scenes and prefabs
// wire (target object, method name, optional argument) and the listeners added at run time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A call written in a scene or prefab: a method of the target's object, by name.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public object argument;

        internal void Invoke(object[] dynamicArgs)
        {
            if (Object.IsNull(target) || string.IsNullOrEmpty(method)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            var candidates = new List<object> { target };
            if (go != null) { candidates.Add(go); candidates.AddRange(go.GetComponents<Component>()); }
            // The method may be found on the target, on its GameObject or on any component beside
            // it; the first public instance method with that name and fitting parameters is used.
            // Unity calls the method only on the stored target object.
            foreach (var c in candidates)
                foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (m.Name != method) continue;
                    var ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0) args = null;
                    else if (ps.Length == 1 && argument != null) args = new[] { Convert(argument, ps[0].ParameterType) };
                    else if (dynamicArgs != null && ps.Length == dynamicArgs.Length) args = dynamicArgs;
                    else continue;
                    try { m.Invoke(c, args); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    return;
                }
            Debug.LogError($"UnityEvent: no method '{method}' on '{target.name}'.");
        }

        static object Convert(object v, Type t)
        {
            if (v is Newtonsoft.Json.Linq.JToken tok) return Serializer.Read(tok, t, null);
            return t.IsInstanceOfType(v) ? v : System.Convert.ChangeType(v, t);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        internal readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke()
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(null);
            foreach (UnityAction d in listeners.ToArray()) d();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(new object[] { arg0 });
            foreach (UnityAction<T0> d in listeners.ToArray()) d(arg0);
        }
    }
}
