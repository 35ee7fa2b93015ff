// Stand-in for the Unity engine's UnityEngine.Object: the base of every engine object, with
// "fake null" (a destroyed object compares equal to null and is false as a bool), Instantiate,
// Destroy (deferred to the end of the frame), DestroyImmediate, DontDestroyOnLoad and FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;

        private string m_Name = "";
        private int m_Id = ++s_NextId;
        internal bool m_Destroyed;
        /// <summary>True for assets (prefab assets, things Resources loaded): Destroy refuses them.</summary>
        internal bool m_IsAsset;

        public Object() { }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value ?? ""; }

        public int GetInstanceID() { return m_Id; }

        /// <summary>A field-by-field copy with its own identity (Instantiate of plain assets such as textures).</summary>
        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_Id = ++s_NextId;
            copy.m_Destroyed = false;
            copy.m_IsAsset = false;
            return copy;
        }

        internal bool IsAlive { get { return !m_Destroyed; } }

        public override string ToString()
        {
            return IsAlive ? name + " (" + GetType().FullName + ")" : "null";
        }

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && !IsAlive;
        }

        public override int GetHashCode() { return m_Id; }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && exists.IsAlive;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || !x.IsAlive;
            bool yNull = ReferenceEquals(y, null) || !y.IsAlive;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Engine.Instantiate(original, null, false, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Engine.Instantiate(original, parent, false, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Engine.Instantiate(original, parent, instantiateInWorldSpace, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Instantiate(original, null, false, new KeyValuePair<Vector3, Quaternion>(position, rotation));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Engine.Instantiate(original, parent, false, new KeyValuePair<Vector3, Quaternion>(position, rotation));
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the current frame (or after t seconds of scaled time).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            if (obj.m_IsAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!obj) return;
            if (obj.m_IsAsset && !allowDestroyingAssets)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            Engine.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component c) go = c.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroy = true;
        }

        // ---- Find ----

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in Engine.FindInWorld(typeof(T), includeInactive)) found.Add((T)o);
            return found.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Engine.FindInWorld(type, false).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            List<Object> all = Engine.FindInWorld(typeof(T), false);
            return all.Count > 0 ? (T)all[0] : null;
        }
    }
}
