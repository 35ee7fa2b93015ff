// Stand-in for the Unity engine's GameObject (components, active state, tags, layers,
// GameObject.Find with paths) and LayerMask (built-in layers plus project layers made known on first use).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        /// <summary>False while a scene or prefab builder runs (no messages yet) and for prefab assets.</summary>
        internal bool m_Live;
        internal bool m_DontDestroy;
        /// <summary>Set on the root of a prefab asset: its builder makes fresh copies.</summary>
        internal PrefabEntry m_Prefab;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.InitGameObject(this, false);
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Engine.InitGameObject(this, rect);
            foreach (Type t in components)
            {
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
            }
        }

        public GameObject gameObject { get { return this; } }

        public Transform transform { get { return (Transform)m_Components[0]; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    if (!t.gameObject.m_ActiveSelf) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            Engine.Sync(this);
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is accepted here, and null or empty becomes "Untagged"; Unity instead
            // throws when the tag is not defined in the project's tag list.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// This compares the stored string for any tag name; Unity logs an error when the tag asked
        /// for is not defined in the project.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        /// <summary>
        /// Any int is stored here; Unity refuses a layer outside 0 to 31 and logs an error.
        /// </summary>
        public int layer { get; set; }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            return Engine.AddComponent(this, componentType, true);
        }

        public T GetComponent<T>() { return (T)(object)Lookup.First(this, typeof(T)); }
        public Component GetComponent(Type type) { return Lookup.First(this, type); }
        public T[] GetComponents<T>() { return Lookup.Cast<T>(Lookup.All(this, typeof(T))); }
        public Component[] GetComponents(Type type) { return Lookup.All(this, type).ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)Lookup.FirstInChildren(this, typeof(T), includeInactive);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Lookup.Cast<T>(Lookup.InChildren(this, typeof(T), includeInactive));
        }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            List<Component> all = Lookup.InParents(this, typeof(T), includeInactive);
            return all.Count > 0 ? (T)(object)all[0] : default(T);
        }

        // ---- messages ----

        public void SendMessage(string methodName) { Messages.Send(this, methodName, false, null); }
        public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, true, value); }
        /// <summary>
        /// The options argument is ignored, so RequireReceiver and DontRequireReceiver act the
        /// same. In Unity the option decides whether a missing receiver is reported as an error.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value); }
        /// <summary>
        /// The options argument is ignored here too, as in the overload above.
        /// </summary>
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName); }

        // ---- lookup ----

        /// <summary>
        /// Finds an active object by name, or by a "/"-separated path; a leading "/" means the first name is a root.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            foreach (GameObject go in Engine.WorldObjects(false))
            {
                if (go.name != parts[0]) continue;
                if (fromRoot && go.transform.parent != null) continue;
                Transform t = go.transform;
                for (int i = 1; i < parts.Length && t != null; i++) t = t.ChildNamed(parts[i]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.WorldObjects(false))
            {
                if (go.m_Tag == tag) return go;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject go in Engine.WorldObjects(false))
            {
                if (go.m_Tag == tag) found.Add(go);
            }
            return found.ToArray();
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    /// <summary>
    /// Layers: Unity's built-in names, and project layers that get the next free user layer (8..31) the
    /// first time a name is asked for, the same number every time after (kept across StandIn.Reset).
    /// </summary>
    public struct LayerMask
    {
        private static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++)
            {
                if (s_Names[i] == layerName) return i;
            }
            for (int i = 8; i < 32; i++)
            {
                if (s_Names[i] == null)
                {
                    s_Names[i] = layerName;
                    return i;
                }
            }
            return -1;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
