// Stand-in for the Unity engine's Transform and RectTransform: the object hierarchy (sibling order,
// Find by path, re-parenting) and local/world position, rotation and scale composed 2D-style
// (rotation about z and scale; x and y angles are kept but do not move children).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Transform keeps the hierarchy as parent links plus ordered child lists, and Engine orders
    /// the objects that have no parent. World position, z angle and scale are computed on each read
    /// by walking up the parents. Writing a world position converts it back to local values through
    /// the parent.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Vector3 m_LocalEuler;
        internal Vector3 m_LocalScale = Vector3.one;

        // ---- local values ----

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }

        public Vector3 localEulerAngles
        {
            get { return Quaternion.Euler(m_LocalEuler).eulerAngles; }
            set { m_LocalEuler = value; }
        }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(m_LocalEuler); }
            set { m_LocalEuler = value.rawEuler; }
        }

        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        // ---- world values ----

        private float WorldZ
        {
            get { return m_Parent == null ? m_LocalEuler.z : m_Parent.WorldZ + m_LocalEuler.z; }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            // Unity combines the full rotation with the parent's, but here the x and y angles stay
            // local even under a rotated parent.
            get { return Quaternion.Euler(m_LocalEuler.x, m_LocalEuler.y, WorldZ); }
            set
            {
                Vector3 e = value.rawEuler;
                m_LocalEuler = new Vector3(e.x, e.y, m_Parent == null ? e.z : e.z - m_Parent.WorldZ);
            }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 TransformPoint(Vector3 p) { return position + Mathf.RotateZ(Vector3.Scale(lossyScale, p), WorldZ); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 d = Mathf.RotateZ(p - position, -WorldZ);
            Vector3 s = lossyScale;
            return new Vector3(s.x != 0 ? d.x / s.x : 0, s.y != 0 ? d.y / s.y : 0, s.z != 0 ? d.z / s.z : 0);
        }

        /// <summary>Adds the angles to the rotation (about z they simply add up in 2D).</summary>
        public void Rotate(Vector3 eulers) { m_LocalEuler += eulers; }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        /// <summary>Keeps the world position, rotation and scale.</summary>
        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Transform target = p ? p : null;
            if (ReferenceEquals(target, m_Parent)) return;
            if (target != null && (ReferenceEquals(target, this) || target.IsChildOf(this)))
            {
                Debug.LogError("Cannot make '" + name + "' a child of itself or of its own child.");
                return;
            }
            Vector3 wp = position;
            float wz = WorldZ;
            Vector3 ws = lossyScale;

            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else Engine.RemoveRoot(gameObject);
            m_Parent = target;
            if (target != null) target.m_Children.Add(this);
            else Engine.AddRoot(gameObject);

            if (worldPositionStays && target != null)
            {
                position = wp;
                // Re-parenting keeps only the world z angle. Unity keeps the full world rotation,
                // adjusting the local x and y angles too.
                m_LocalEuler.z = wz - target.WorldZ;
                Vector3 ps = target.lossyScale;
                m_LocalScale = new Vector3(ps.x != 0 ? ws.x / ps.x : 0, ps.y != 0 ? ws.y / ps.y : 0, ps.z != 0 ? ws.z / ps.z : 0);
            }
            else if (worldPositionStays)
            {
                m_LocalPosition = wp;
                m_LocalEuler.z = wz;
                m_LocalScale = ws;
            }
            Engine.Sync(gameObject);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }

        /// <summary>Finds a descendant by a "/"-separated path of child names; inactive children count too.</summary>
        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException("n");
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                t = part == ".." ? t.m_Parent : t.ChildNamed(part);
                if (t == null) return null;
            }
            return t;
        }

        internal Transform ChildNamed(string childName)
        {
            foreach (Transform c in m_Children)
            {
                if (c.name == childName) return c;
            }
            return null;
        }

        public int GetSiblingIndex() { return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : Engine.RootIndex(gameObject); }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
            {
                Engine.SetRootIndex(gameObject, index);
                return;
            }
            List<Transform> list = m_Parent.m_Children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, p)) return true;
            }
            return false;
        }

        /// <summary>
        /// This walks a copy of the child list taken when enumeration starts, so adding, removing
        /// or reordering children during a foreach does not change it. Unity's enumerator reads the
        /// live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        internal virtual void CopyValuesFrom(Transform other)
        {
            m_LocalPosition = other.m_LocalPosition;
            m_LocalEuler = other.m_LocalEuler;
            m_LocalScale = other.m_LocalScale;
        }
    }

    /// <summary>
    /// A UI transform. anchoredPosition is the local x,y (the anchor reference point is the parent's pivot);
    /// the rect's size is sizeDelta plus the parent's size times (anchorMax - anchorMin).
    /// </summary>
    public sealed class RectTransform : Transform
    {
        internal Vector2 m_SizeDelta = new Vector2(100, 100);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }


        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }

        private Vector2 ParentSize
        {
            get { return m_Parent is RectTransform p ? p.rect.size : Vector2.zero; }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = m_SizeDelta + Vector2.Scale(ParentSize, m_AnchorMax - m_AnchorMin);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        internal override void CopyValuesFrom(Transform other)
        {
            base.CopyValuesFrom(other);
            if (other is RectTransform r)
            {
                m_SizeDelta = r.m_SizeDelta;
                m_Pivot = r.m_Pivot;
                m_AnchorMin = r.m_AnchorMin;
                m_AnchorMax = r.m_AnchorMax;
            }
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
