// Host API of the Unity engine stand-in (UnityEngine.StandIn) and the engine core behind it: the world
// of GameObjects, the lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy),
// scene and prefab builders, Instantiate, deferred Destroy and the frame loop. No renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

// [Serializable] / [NonSerialized] are read as flags to copy fields the way Unity's serializer would.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    /// <summary>What a test or the example uses to drive the engine stand-in.</summary>
    public static partial class StandIn
    {
        internal static int s_ScreenWidth = 1024;
        internal static int s_ScreenHeight = 768;

        /// <summary>Raised once per frame, after Update and before coroutines resume (tweens, animators advance on it).</summary>
        internal static event Action FrameTick;

        /// <summary>Raised by Reset after the world is destroyed; pieces with static state clear themselves.</summary>
        internal static event Action Resetting;

        public static string StreamingAssetsPath { get; set; } = DefaultFolder("StreamingAssets");
        public static string ResourcesPath { get; set; } = DefaultFolder("Resources");
        /// <summary>
        /// Each Reset makes a new randomly named folder under the system temp path, so files saved
        /// there do not survive a Reset. Unity's persistentDataPath stays the same folder for an
        /// app from one run to the next.
        /// </summary>
        public static string PersistentDataPath { get; set; } = FreshTempFolder();

        /// <summary>Seconds per frame (unscaled), default 1/30.</summary>
        public static float FrameDelta { get; set; } = 1f / 30f;

        /// <summary>
        /// The platform here is a plain settable value: Android by default and again after Reset.
        /// In Unity the platform reported is the one the build actually runs on.
        /// </summary>
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
        public static bool IsEditor { get; set; }

        /// <summary>Debug.Log lines (warnings start with "Warning: ", errors with "Error: ").</summary>
        public static List<string> Logs { get; } = new List<string>();
        public static List<string> OpenedUrls { get; } = new List<string>();
        public static int QuitCalls { get; internal set; }

        /// <summary>Name of the scene loaded last ("" before any).</summary>
        public static string SceneName { get; internal set; } = "";
        public static List<string> LoadedScenes { get; } = new List<string>();

        public static void SetScreen(int width, int height)
        {
            s_ScreenWidth = width;
            s_ScreenHeight = height;
        }

        /// <summary>Registers a scene: the builder makes its objects (dormant while it runs, live when it returns).</summary>
        public static void RegisterScene(string name, Action build) { Engine.s_Scenes[name] = build; }

        /// <summary>
        /// Registers a prefab under a Resources path: Resources.Load builds it once as a dormant asset;
        /// Instantiate of that asset runs the builder again and brings the copy live.
        /// </summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            Engine.s_Prefabs[path] = new PrefabEntry { path = path, build = build };
        }

        /// <summary>Loads a registered scene now (unloading everything not marked DontDestroyOnLoad).</summary>
        public static void LoadScene(string name)
        {
            if (!Engine.s_Scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered.");
            Engine.LoadSceneNow(name, false);
        }

        /// <summary>The live root objects, in order.</summary>
        public static GameObject[] RootObjects() { return Engine.s_Roots.FindAll(g => !g.m_Destroyed).ToArray(); }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        /// <summary>Steps as many frames as the seconds take at FrameDelta.</summary>
        public static void Run(float seconds)
        {
            Step((int)Math.Ceiling(seconds / FrameDelta - 1e-4));
        }

        /// <summary>Steps until cond holds (checked before each frame) or maxSeconds have passed; returns cond's last answer.</summary>
        public static bool RunUntil(Func<bool> cond, float maxSeconds)
        {
            double elapsed = 0;
            while (!cond())
            {
                if (elapsed >= maxSeconds - 1e-6) return false;
                Step();
                elapsed += FrameDelta;
            }
            return true;
        }

        /// <summary>
        /// Destroys every object (DontDestroyOnLoad ones too; OnDisable/OnDestroy run, exceptions from them are
        /// dropped), clears time, logs, registered scenes and prefabs, paths and settings, then raises Resetting.
        /// </summary>
        public static void Reset()
        {
            Engine.Clear();
            FrameDelta = 1f / 30f;
            Time.Reset(FrameDelta);
            Logs.Clear();
            OpenedUrls.Clear();
            QuitCalls = 0;
            SceneName = "";
            LoadedScenes.Clear();
            s_ScreenWidth = 1024;
            s_ScreenHeight = 768;
            Platform = RuntimePlatform.Android;
            IsEditor = false;
            StreamingAssetsPath = DefaultFolder("StreamingAssets");
            ResourcesPath = DefaultFolder("Resources");
            PersistentDataPath = FreshTempFolder();
            Resources.ClearCache();
            Resetting?.Invoke();
        }

        internal static void RaiseFrameTick() { FrameTick?.Invoke(); }

        private static string DefaultFolder(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, name).Replace('\\', '/');
        }

        private static string FreshTempFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(dir);
            return dir.Replace('\\', '/');
        }
    }

    internal sealed class PrefabEntry
    {
        internal string path;
        internal Func<GameObject> build;
        internal GameObject asset;
    }

    internal static class Engine
    {
        internal static GameObject s_PendingOwner;
        internal static readonly List<GameObject> s_Roots = new List<GameObject>();
        internal static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, PrefabEntry> s_Prefabs = new Dictionary<string, PrefabEntry>();

        private sealed class BuildFrame
        {
            internal bool asset;
            internal readonly List<GameObject> created = new List<GameObject>();
        }

        private sealed class PendingDestroy
        {
            internal Object obj;
            internal double due;
        }

        private static readonly List<BuildFrame> s_Builds = new List<BuildFrame>();
        private static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();
        private static string s_PendingScene;
        private static AsyncOperation s_PendingSceneOp;

        // ---- objects and components ----

        internal static void InitGameObject(GameObject go, bool rect)
        {
            go.m_IsAsset = s_Builds.Exists(f => f.asset);
            go.m_Live = s_Builds.Count == 0;
            go.m_Components.Add(CreateComponent(go, rect ? typeof(RectTransform) : typeof(Transform)));
            if (!go.m_IsAsset) s_Roots.Add(go);
            if (s_Builds.Count > 0) s_Builds[s_Builds.Count - 1].created.Add(go);
        }

        private static Component CreateComponent(GameObject go, Type type)
        {
            Component c;
            s_PendingOwner = go;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                s_PendingOwner = null;
            }
            c.m_GameObject = go;
            c.m_IsAsset = go.m_IsAsset;
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type, bool sync)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform))
            {
                EnsureRect(go);
                return go.transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAbstract && Lookup.First(go, t) == null) AddComponent(go, t, sync);
                }
            }
            if (NeedsRect(type)) EnsureRect(go);
            Component c = CreateComponent(go, type);
            go.m_Components.Add(c);
            if (sync) SyncComponent(c);
            return c;
        }

        /// <summary>UI components (namespace UnityEngine.UI, or anything derived from a type named Graphic) need a RectTransform.</summary>
        private static bool NeedsRect(Type type)
        {
            if (type.Namespace == "UnityEngine.UI") return true;
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.Name == "Graphic") return true;
            }
            return false;
        }

        /// <summary>Swaps a plain Transform for a RectTransform, keeping values, parent, sibling place and children.</summary>
        internal static void EnsureRect(GameObject go)
        {
            Transform old = go.transform;
            if (old is RectTransform) return;
            RectTransform rt = (RectTransform)CreateComponent(go, typeof(RectTransform));
            rt.CopyValuesFrom(old);
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                List<Transform> siblings = old.m_Parent.m_Children;
                siblings[siblings.IndexOf(old)] = rt;
            }
            foreach (Transform child in old.m_Children) child.m_Parent = rt;
            rt.m_Children.AddRange(old.m_Children);
            old.m_Children.Clear();
            old.m_Parent = null;
            rt.m_Awoken = old.m_Awoken;
            rt.m_EnableCalled = old.m_EnableCalled;
            rt.m_Started = old.m_Started;
            go.m_Components[0] = rt;
            old.m_Destroyed = true;
        }

        // ---- lifecycle ----

        private static bool On(Component c)
        {
            GameObject go = c.m_GameObject;
            return go != null && go.m_Live && !go.m_Destroyed && !c.m_Destroyed && go.activeInHierarchy;
        }

        /// <summary>Brings one component in line with its object's state: Awake, OnEnable, OnDisable as due.</summary>
        internal static void SyncComponent(Component c)
        {
            if (c is Transform) return;
            if (On(c))
            {
                if (!c.m_Awoken)
                {
                    c.m_Awoken = true;
                    Messages.Call(c, "Awake");
                    if (!On(c))
                    {
                        SyncComponent(c);
                        return;
                    }
                }
                if (c.IsEnabled && !c.m_EnableCalled)
                {
                    c.m_EnableCalled = true;
                    Messages.Call(c, "OnEnable");
                }
                else if (!c.IsEnabled && c.m_EnableCalled)
                {
                    c.m_EnableCalled = false;
                    Messages.Call(c, "OnDisable");
                }
            }
            else
            {
                if (c.m_EnableCalled)
                {
                    c.m_EnableCalled = false;
                    Messages.Call(c, "OnDisable");
                }
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    Invokes.Cancel(mb, null);
                }
            }
        }

        /// <summary>Brings a whole subtree in line (after SetActive, SetParent, going live).</summary>
        internal static void Sync(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed) SyncComponent(c);
                }
            }
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> list = new List<GameObject>();
            AddSubtree(root, list);
            return list;
        }

        private static void AddSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.transform.m_Children) AddSubtree(c.gameObject, list);
        }

        // ---- world ----

        internal static void AddRoot(GameObject go)
        {
            if (!go.m_IsAsset && !go.m_Destroyed && !s_Roots.Contains(go)) s_Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }

        internal static int RootIndex(GameObject go) { return Math.Max(0, s_Roots.IndexOf(go)); }

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (!s_Roots.Remove(go)) return;
            s_Roots.Insert(Math.Max(0, Math.Min(index, s_Roots.Count)), go);
        }

        /// <summary>World objects depth-first in sibling order; inactive ones (and what is below them) only when asked.</summary>
        internal static List<GameObject> WorldObjects(bool includeInactive)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject root in s_Roots.ToArray()) AddWorld(root, includeInactive, list);
            return list;
        }

        private static void AddWorld(GameObject go, bool includeInactive, List<GameObject> list)
        {
            if (go.m_Destroyed || (!includeInactive && !go.m_ActiveSelf)) return;
            list.Add(go);
            foreach (Transform c in go.transform.m_Children) AddWorld(c.gameObject, includeInactive, list);
        }

        internal static List<Object> FindInWorld(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in WorldObjects(includeInactive))
            {
                if (!go.m_Live) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c)) found.Add(c);
                }
            }
            return found;
        }

        private static List<Component> LiveComponents(Func<Component, bool> filter)
        {
            List<Component> list = new List<Component>();
            // Start, Update and LateUpdate reach components in hierarchy order: roots in list
            // order, then depth-first through children, then components in the order they were
            // added. Unity instead honors Script Execution Order settings and
            // DefaultExecutionOrder, which play no part here.
            foreach (GameObject go in WorldObjects(false))
            {
                if (!go.m_Live) continue;
                foreach (Component c in go.m_Components)
                {
                    if (!(c is Transform) && filter(c)) list.Add(c);
                }
            }
            return list;
        }

        // ---- builders ----

        private static void BeginBuild(bool asset) { s_Builds.Add(new BuildFrame { asset = asset }); }

        private static void EndBuild(bool ok)
        {
            BuildFrame frame = s_Builds[s_Builds.Count - 1];
            s_Builds.RemoveAt(s_Builds.Count - 1);
            if (!ok || frame.asset) return;
            if (s_Builds.Count > 0)
            {
                s_Builds[s_Builds.Count - 1].created.AddRange(frame.created);
                return;
            }
            HashSet<GameObject> set = new HashSet<GameObject>(frame.created);
            foreach (GameObject go in frame.created)
            {
                if (!go.m_IsAsset) go.m_Live = true;
            }
            foreach (GameObject go in frame.created)
            {
                if (go.m_IsAsset || go.m_Destroyed) continue;
                Transform p = go.transform.m_Parent;
                if (p == null || !set.Contains(p.gameObject)) Sync(go);
            }
        }

        /// <summary>The dormant asset root of a registered prefab (built on first use), or null.</summary>
        internal static GameObject PrefabAsset(string path)
        {
            if (path == null || !s_Prefabs.TryGetValue(path, out PrefabEntry entry)) return null;
            if (entry.asset == null || entry.asset.m_Destroyed)
            {
                BeginBuild(true);
                GameObject root;
                try
                {
                    root = entry.build();
                }
                finally
                {
                    EndBuild(true);
                }
                if (root == null) throw new InvalidOperationException("The builder of prefab '" + path + "' returned null.");
                root.m_Prefab = entry;
                entry.asset = root;
            }
            return entry.asset;
        }

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, KeyValuePair<Vector3, Quaternion>? at)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject;
            if (src == null && original is Component comp) src = comp.m_GameObject;
            if (src == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject root;
            Dictionary<object, object> map = null;
            BeginBuild(false);
            bool ok = false;
            try
            {
                if (src.m_Prefab != null)
                {
                    // A prefab copy reruns the registered builder rather than cloning the asset,
                    // so changes made at run time to the loaded asset do not reach the copy.
                    // Unity's Instantiate copies the current state of whatever it is given.
                    root = src.m_Prefab.build();
                    if (root == null) throw new InvalidOperationException("The builder of prefab '" + src.m_Prefab.path + "' returned null.");
                }
                else
                {
                    map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                    root = DeepCopy(src, map);
                }
                root.name = src.name + "(Clone)";
                if (parent) root.transform.SetParent(parent, worldStays || at.HasValue);
                if (at.HasValue)
                {
                    root.transform.position = at.Value.Key;
                    root.transform.rotation = at.Value.Value;
                }
                ok = true;
            }
            finally
            {
                EndBuild(ok);
            }

            if (original is GameObject) return root;
            if (map != null) return (Object)map[original];
            return Counterpart(src, (Component)original, root);
        }

        /// <summary>The component in a fresh prefab copy that sits where the original sits in the asset.</summary>
        private static Component Counterpart(GameObject assetRoot, Component original, GameObject copyRoot)
        {
            GameObject go = original.m_GameObject;
            List<int> path = new List<int>();
            for (Transform t = go.transform; t != assetRoot.transform && t.m_Parent != null; t = t.m_Parent)
            {
                path.Insert(0, t.m_Parent.m_Children.IndexOf(t));
            }
            Transform target = copyRoot.transform;
            foreach (int i in path)
            {
                if (i < 0 || i >= target.m_Children.Count) return copyRoot.GetComponent(original.GetType());
                target = target.m_Children[i];
            }
            Type type = original.GetType();
            int index = go.m_Components.FindAll(c => c.GetType() == type).IndexOf(original);
            List<Component> same = target.gameObject.m_Components.FindAll(c => c.GetType() == type);
            return index >= 0 && index < same.Count ? same[index] : copyRoot.GetComponent(type);
        }

        private static GameObject DeepCopy(GameObject src, Dictionary<object, object> map)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(src, null, map, pairs);
            Dictionary<object, object> visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                if (p.Key is Behaviour b) ((Behaviour)p.Value).m_Enabled = b.m_Enabled;
                CopyFields(p.Key, p.Value, map, visited);
            }
            return root;
        }

        private static GameObject CopyTree(GameObject s, Transform parent, Dictionary<object, object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject d = s.transform is RectTransform ? new GameObject(s.name, typeof(RectTransform)) : new GameObject(s.name);
            d.m_ActiveSelf = s.m_ActiveSelf;
            d.tag = s.tag;
            d.layer = s.layer;
            d.transform.CopyValuesFrom(s.transform);
            if (parent != null)
            {
                RemoveRoot(d);
                d.transform.m_Parent = parent;
                parent.m_Children.Add(d.transform);
            }
            map[s] = d;
            map[s.transform] = d.transform;
            for (int i = 1; i < s.m_Components.Count; i++)
            {
                Component sc = s.m_Components[i];
                Component dc = CreateComponent(d, sc.GetType());
                d.m_Components.Add(dc);
                map[sc] = dc;
                pairs.Add(new KeyValuePair<Component, Component>(sc, dc));
            }
            foreach (Transform child in s.transform.m_Children) CopyTree(child.gameObject, d.transform, map, pairs);
            return d;
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object)
                || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(object);
        }

        private const BindingFlags FieldFlags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Copies fields roughly as Unity's serializer carries them into a clone: Object references into the
        /// copied hierarchy point at the copies; values, strings, arrays, List&lt;T&gt; and [Serializable] classes
        /// are copied (delegates inside a list are shared). Fields marked [NonSerialized], delegate fields and
        /// fields of other reference types (dictionaries, tweens, ...) keep the new instance's own value.
        /// </summary>
        private static void CopyFields(object src, object dst, Dictionary<object, object> map, Dictionary<object, object> visited)
        {
            for (Type t = src.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    // Unity's serializer carries only public fields and fields marked
                    // SerializeField into a clone. Here private and protected fields are copied as
                    // well; only NonSerialized fields, constants and delegate fields are skipped.
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (TryCopy(f.GetValue(src), map, visited, out object value)) f.SetValue(dst, value);
                }
            }
        }

        private static bool TryCopy(object v, Dictionary<object, object> map, Dictionary<object, object> visited, out object result)
        {
            result = v;
            if (v == null) return true;
            if (v is Object o)
            {
                if (map.TryGetValue(o, out object mapped)) result = mapped;
                return true;
            }
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate) return true;
            if (visited.TryGetValue(v, out result)) return true;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                visited[v] = na;
                for (int i = 0; i < a.Length; i++)
                {
                    if (!TryCopy(a.GetValue(i), map, visited, out object e)) return false;
                    na.SetValue(e, i);
                }
                result = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                visited[v] = nl;
                foreach (object item in (IList)v)
                {
                    if (!TryCopy(item, map, visited, out object e)) return false;
                    nl.Add(e);
                }
                result = nl;
                return true;
            }
            bool serializable = (t.Attributes & TypeAttributes.Serializable) != 0;
            if (!serializable || (t.Namespace != null && t.Namespace.StartsWith("System"))) return false;
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            visited[v] = copy;
            CopyFields(v, copy, map, visited);
            result = copy;
            return true;
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            double due = Time.s_Time + Math.Max(0, delay);
            PendingDestroy existing = s_PendingDestroys.Find(p => ReferenceEquals(p.obj, obj));
            if (existing != null)
            {
                existing.due = Math.Min(existing.due, due);
                return;
            }
            s_PendingDestroys.Add(new PendingDestroy { obj = obj, due = due });
        }

        private static void RunPendingDestroys()
        {
            while (true)
            {
                List<PendingDestroy> due = s_PendingDestroys.FindAll(p => Time.s_Time + 1e-6 >= p.due);
                if (due.Count == 0) return;
                s_PendingDestroys.RemoveAll(p => due.Contains(p));
                Guarded guard = new Guarded();
                foreach (PendingDestroy p in due) guard.Run(() => DestroyNow(p.obj));
                guard.Rethrow();
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t && t.m_GameObject != null && ReferenceEquals(t.m_GameObject.transform, t))
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> list = Subtree(go);
            Guarded guard = new Guarded();
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_EnableCalled)
                    {
                        c.m_EnableCalled = false;
                        guard.Run(() => Messages.Call(c, "OnDisable"));
                    }
                    StopMono(c);
                }
            }
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Awoken && !(c is Transform)) guard.Run(() => Messages.Call(c, "OnDestroy"));
                }
            }
            Transform parent = go.transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.transform);
            else RemoveRoot(go);
            foreach (GameObject g in list)
            {
                g.m_Destroyed = true;
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    StopMono(c);
                }
            }
            guard.Rethrow();
        }

        private static void DestroyComponent(Component c)
        {
            Guarded guard = new Guarded();
            if (c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                guard.Run(() => Messages.Call(c, "OnDisable"));
            }
            StopMono(c);
            if (c.m_Awoken) guard.Run(() => Messages.Call(c, "OnDestroy"));
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
            StopMono(c);
            guard.Rethrow();
        }

        private static void StopMono(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
        }

        /// <summary>Runs every step even when one throws; the first exception is rethrown at the end.</summary>
        private sealed class Guarded
        {
            private ExceptionDispatchInfo m_First;

            internal void Run(Action a)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    if (m_First == null) m_First = ExceptionDispatchInfo.Capture(e);
                }
            }

            internal void Rethrow() { m_First?.Throw(); }
        }

        // ---- scenes ----

        internal static void RequestScene(string name, AsyncOperation op)
        {
            s_PendingScene = name;
            s_PendingSceneOp = op;
        }

        internal static void LoadSceneNow(string name, bool additive)
        {
            Guarded guard = new Guarded();
            if (!additive)
            {
                List<GameObject> unloading = s_Roots.FindAll(r => !r.m_DontDestroy && !r.m_Destroyed);
                // As in Unity, the whole scene gets OnDisable before anything in it gets OnDestroy,
                // so OnDisable may still reach the scene's singletons (Indicators.Instance).
                foreach (GameObject root in unloading)
                {
                    foreach (GameObject g in Subtree(root))
                    {
                        foreach (Component c in g.m_Components.ToArray())
                        {
                            if (!c.m_EnableCalled) continue;
                            c.m_EnableCalled = false;
                            guard.Run(() => Messages.Call(c, "OnDisable"));
                        }
                    }
                }
                foreach (GameObject root in unloading)
                {
                    if (!root.m_Destroyed) guard.Run(() => DestroyNow(root));
                }
            }
            StandIn.SceneName = name;
            StandIn.LoadedScenes.Add(name);
            Time.s_LevelLoadTime = Time.s_Time;
            BeginBuild(false);
            bool ok = false;
            try
            {
                s_Scenes[name]();
                ok = true;
            }
            finally
            {
                EndBuild(ok);
            }
            guard.Rethrow();
            SceneManagement.SceneManager.RaiseLoaded(name, additive);
        }

        private static void RunPendingScene()
        {
            if (s_PendingScene == null) return;
            if (s_PendingSceneOp != null && !s_PendingSceneOp.allowSceneActivation) return;
            string name = s_PendingScene;
            AsyncOperation op = s_PendingSceneOp;
            s_PendingScene = null;
            s_PendingSceneOp = null;
            if (!s_Scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            try
            {
                LoadSceneNow(name, false);
            }
            finally
            {
                op?.Complete();
            }
        }

        // ---- frame ----

        internal static void Frame()
        {
            // Every frame advances time by the same FrameDelta, 1/30 s unless set. Unity's
            // deltaTime instead follows the real time each frame took.
            Time.Advance(StandIn.FrameDelta);
            Coroutines.s_InFrame = true;
            try
            {
                RunStarts();
                RunMessage("Update");
                StandIn.RaiseFrameTick();
                Coroutines.RunPass();
                Invokes.Run();
                RunMessage("LateUpdate");
                Coroutines.s_InEndOfFrame = true;
                Coroutines.RunEndOfFrame();
                Coroutines.s_InEndOfFrame = false;
                // Objects passed to Destroy are removed only at this point, after LateUpdate and
                // after end-of-frame coroutines have resumed. Unity carries out that destruction
                // after the Update loop and before rendering, so a WaitForEndOfFrame coroutine
                // there no longer sees them.
                RunPendingDestroys();
                RunPendingScene();
            }
            finally
            {
                Coroutines.s_InFrame = false;
                Coroutines.s_InEndOfFrame = false;
            }
        }

        private static void RunStarts()
        {
            for (int round = 0; round < 100; round++)
            {
                List<Component> due = LiveComponents(c => c.m_EnableCalled && !c.m_Started);
                if (due.Count == 0) return;
                foreach (Component c in due)
                {
                    if (c.m_Started || !c.m_EnableCalled || !On(c)) continue;
                    c.m_Started = true;
                    object r = Messages.Call(c, "Start");
                    if (r is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            }
        }

        private static void RunMessage(string message)
        {
            foreach (Component c in LiveComponents(c => c.m_Started && c.m_EnableCalled))
            {
                if (c.m_EnableCalled && c.IsEnabled && On(c)) Messages.Call(c, message);
            }
        }

        // ---- reset ----

        internal static void Clear()
        {
            Guarded guard = new Guarded();
            foreach (GameObject root in s_Roots.ToArray())
            {
                if (!root.m_Destroyed) guard.Run(() => DestroyNow(root));
            }
            foreach (PrefabEntry e in s_Prefabs.Values)
            {
                if (e.asset != null && !e.asset.m_Destroyed) guard.Run(() => DestroyNow(e.asset));
            }
            s_Roots.Clear();
            s_Builds.Clear();
            s_PendingDestroys.Clear();
            s_PendingScene = null;
            s_PendingSceneOp = null;
            s_Scenes.Clear();
            s_Prefabs.Clear();
            Coroutines.Clear();
            Invokes.Clear();
        }
    }
}
