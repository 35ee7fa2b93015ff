// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: component lookup,
// enabled state (OnEnable/OnDisable), coroutines, Invoke and SendMessage by method name (any visibility).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;
        internal bool m_EnableCalled;
        internal bool m_Started;

        public Component()
        {
            // AddComponent hands the owner over before the constructor runs, so constructors may use it.
            m_GameObject = Engine.s_PendingOwner;
        }

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject != null ? m_GameObject.transform : this as Transform; } }

        internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }

        internal override void SetName(string value)
        {
            if (m_GameObject != null) m_GameObject.name = value;
            else base.SetName(value);
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

        /// <summary>Whether the component counts as enabled (always for plain components).</summary>
        internal virtual bool IsEnabled { get { return true; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return gameObject.GetComponents(type); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return gameObject.GetComponentInParent<T>(includeInactive); }

        /// <summary>
        /// No receiver is reported: a name that no MonoBehaviour on the object declares is silently
        /// ignored, unlike Unity, where SendMessage requires a receiver by default and logs an
        /// error when none is found.
        /// </summary>
        public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value); }
        /// <summary>
        /// The options argument is ignored in this stub, so RequireReceiver never logs a missing
        /// method; in Unity it does.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value); }
        /// <summary>
        /// The options are dropped here too, unlike Unity, where RequireReceiver makes a missing
        /// method log an error.
        /// </summary>
        public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        /// <summary>Toggling on a live, active object calls OnEnable / OnDisable at once.</summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject != null) Engine.SyncComponent(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && m_EnableCalled; }
        }

        internal override bool IsEnabled { get { return m_Enabled; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield; it then resumes each frame as its yields say.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine, null); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, null, routine); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        /// <summary>Calls the named method (any visibility, no arguments) after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time); }

        public void CancelInvoke() { Invokes.Cancel(this, null); }
        public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
        public bool IsInvoking() { return Invokes.Has(this, null); }
        public bool IsInvoking(string methodName) { return Invokes.Has(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>Component lookups: the object itself first, then depth-first in sibling order.</summary>
    internal static class Lookup
    {
        internal static Component First(GameObject go, Type t)
        {
            foreach (Component c in go.m_Components)
            {
                if (t.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        internal static List<Component> All(GameObject go, Type t)
        {
            List<Component> found = new List<Component>();
            AddFrom(go, t, found);
            return found;
        }

        private static void AddFrom(GameObject go, Type t, List<Component> found)
        {
            foreach (Component c in go.m_Components)
            {
                if (t.IsInstanceOfType(c)) found.Add(c);
            }
        }

        /// <summary>
        /// Without includeInactive only objects active in the hierarchy are searched: nothing under an
        /// inactive object, as in Unity.
        /// </summary>
        internal static List<Component> InChildren(GameObject go, Type t, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            if (includeInactive || go.activeInHierarchy) Walk(go, t, includeInactive, found);
            return found;
        }

        private static void Walk(GameObject go, Type t, bool includeInactive, List<Component> found)
        {
            AddFrom(go, t, found);
            foreach (Transform child in go.transform.m_Children)
            {
                if (includeInactive || child.gameObject.m_ActiveSelf) Walk(child.gameObject, t, includeInactive, found);
            }
        }

        internal static Component FirstInChildren(GameObject go, Type t, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return null;
            List<Component> all = InChildren(go, t, includeInactive);
            return all.Count > 0 ? all[0] : null;
        }

        internal static List<Component> InParents(GameObject go, Type t, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            for (Transform p = go.transform; p != null; p = p.m_Parent)
            {
                if (includeInactive || p.gameObject.activeInHierarchy) AddFrom(p.gameObject, t, found);
            }
            return found;
        }

        internal static T[] Cast<T>(List<Component> list)
        {
            T[] result = new T[list.Count];
            for (int i = 0; i < list.Count; i++) result[i] = (T)(object)list[i];
            return result;
        }
    }

    /// <summary>
    /// Messages by method name: looked up at any visibility through the base classes, the most derived
    /// declaration wins (cached per type). Exceptions from game code are not wrapped.
    /// </summary>
    internal static class Messages
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Cache =
            new Dictionary<Type, Dictionary<string, MethodInfo>>();

        private const BindingFlags Declared =
            BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static MethodInfo Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (!s_Cache.TryGetValue(type, out Dictionary<string, MethodInfo> byName))
                {
                    byName = new Dictionary<string, MethodInfo>();
                    s_Cache[type] = byName;
                }
                if (byName.TryGetValue(name, out MethodInfo found)) return found;
                found = FindWithArg(type, name, false, null);
                byName[name] = found;
                return found;
            }
        }

        /// <summary>A method with no parameter, or (when hasArg) one parameter that accepts the value.</summary>
        internal static MethodInfo FindWithArg(Type type, string name, bool hasArg, object arg)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo fallback = null;
                foreach (MethodInfo m in t.GetMethods(Declared))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (!hasArg && ps.Length == 0) return m;
                    if (hasArg && ps.Length == 1)
                    {
                        Type pt = ps[0].ParameterType;
                        if (arg == null ? !pt.IsValueType : pt.IsInstanceOfType(arg)) return m;
                    }
                    if (hasArg && ps.Length == 0 && fallback == null) fallback = m;
                }
                if (fallback != null) return fallback;
            }
            return null;
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        /// <summary>Calls the named message if the component's type declares it; returns what it returned.</summary>
        internal static object Call(Component c, string name)
        {
            MethodInfo m = Find(c.GetType(), name);
            return m == null ? null : Invoke(m, c, null);
        }

        internal static void Send(GameObject go, string name, bool hasArg, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                MethodInfo m = FindWithArg(c.GetType(), name, hasArg, arg);
                if (m != null) Invoke(m, c, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
        }
    }

    /// <summary>Pending Invoke calls, run on scaled time.</summary>
    internal static class Invokes
    {
        private sealed class Entry
        {
            internal MonoBehaviour target;
            internal string name;
            internal double due;
            internal bool cancelled;
        }

        private static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string name, float delay)
        {
            s_Entries.Add(new Entry { target = target, name = name, due = Time.s_Time + Math.Max(0, delay) });
        }

        internal static void Cancel(MonoBehaviour target, string name)
        {
            foreach (Entry e in s_Entries)
            {
                if (ReferenceEquals(e.target, target) && (name == null || e.name == name)) e.cancelled = true;
            }
            s_Entries.RemoveAll(e => e.cancelled);
        }

        internal static bool Has(MonoBehaviour target, string name)
        {
            return s_Entries.Exists(e => !e.cancelled && ReferenceEquals(e.target, target) && (name == null || e.name == name));
        }

        internal static void Run()
        {
            foreach (Entry e in s_Entries.ToArray())
            {
                if (e.cancelled) continue;
                if (e.target.m_Destroyed || !e.target.gameObject.activeInHierarchy)
                {
                    e.cancelled = true;
                    continue;
                }
                if (Time.s_Time + 1e-6 < e.due) continue;
                e.cancelled = true;
                MethodInfo m = Messages.Find(e.target.GetType(), e.name);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.name + " couldn't be called.");
                    continue;
                }
                try
                {
                    Messages.Invoke(m, e.target, null);
                }
                finally
                {
                    s_Entries.RemoveAll(x => x.cancelled);
                }
            }
            s_Entries.RemoveAll(x => x.cancelled);
        }

        internal static void Clear() { s_Entries.Clear(); }
    }
}
