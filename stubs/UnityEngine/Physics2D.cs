// Stand-in for Unity's 2D renderers and 2D physics queries: Renderer, SpriteRenderer, Collider2D,
// BoxCollider2D, PolygonCollider2D and Physics2D.OverlapPointAll. No solver, no contacts: colliders
// are boxes in their object's space (a polygon is the box of its SpriteRenderer's sprite), placed in
// the world by the transform's position, z rotation and lossyScale; queries ignore z.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        private Sprite m_Sprite;
        private Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

        // World-space box of the sprite (empty at the object's position without a sprite).
        public Bounds bounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = m_Sprite.bounds;
                return Collider2D.WorldBox(transform, local.center, local.size);
            }
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public virtual Vector2 offset { get; set; }

        // The collider's box in its object's space (before position, rotation and scale).
        internal abstract Vector2 LocalSize { get; }
        internal virtual Vector2 LocalCenter { get { return offset; } }

        public Bounds bounds
        {
            get { return WorldBox(transform, LocalCenter, LocalSize); }
        }

        // True when the point (z ignored) lies inside the collider; does not look at enabled.
        public bool OverlapPoint(Vector2 point)
        {
            Vector2 local = ToLocal(transform, point);
            Vector2 c = LocalCenter, s = LocalSize;
            return Math.Abs(local.x - c.x) <= Math.Abs(s.x) / 2f + 1e-5f
                && Math.Abs(local.y - c.y) <= Math.Abs(s.y) / 2f + 1e-5f;
        }

        // The sprite box of a SpriteRenderer on the same object, if it has a sprite.
        internal bool TryGetSpriteBox(out Vector2 center, out Vector2 size)
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null)
            {
                Bounds b = sr.sprite.bounds;
                center = new Vector2(b.center.x, b.center.y);
                size = new Vector2(b.size.x, b.size.y);
                return true;
            }
            center = Vector2.zero;
            size = Vector2.one;
            return false;
        }

        // --- 2D placement: position + rotation about z + lossyScale ---

        internal static Bounds WorldBox(Transform t, Vector2 center, Vector2 size)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector2 corner = new Vector2(center.x + ((i & 1) == 0 ? -0.5f : 0.5f) * size.x, center.y + ((i & 2) == 0 ? -0.5f : 0.5f) * size.y);
                Vector2 w = ToWorld(t, corner);
                minX = Math.Min(minX, w.x); maxX = Math.Max(maxX, w.x);
                minY = Math.Min(minY, w.y); maxY = Math.Max(maxY, w.y);
            }
            float z = t.position.z;
            return new Bounds(new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f, z), new Vector3(maxX - minX, maxY - minY, 0f));
        }

        private static Vector2 ToWorld(Transform t, Vector2 local)
        {
            Vector3 s = t.lossyScale, p = t.position;
            float a = t.eulerAngles.z * (float)Math.PI / 180f;
            float x = local.x * s.x, y = local.y * s.y;
            float cos = (float)Math.Cos(a), sin = (float)Math.Sin(a);
            return new Vector2(p.x + x * cos - y * sin, p.y + x * sin + y * cos);
        }

        private static Vector2 ToLocal(Transform t, Vector2 world)
        {
            Vector3 s = t.lossyScale, p = t.position;
            float a = -t.eulerAngles.z * (float)Math.PI / 180f;
            float dx = world.x - p.x, dy = world.y - p.y;
            float cos = (float)Math.Cos(a), sin = (float)Math.Sin(a);
            float x = dx * cos - dy * sin, y = dx * sin + dy * cos;
            return new Vector2(s.x == 0f ? float.PositiveInfinity : x / s.x, s.y == 0f ? float.PositiveInfinity : y / s.y);
        }
    }

    // Until size (or offset) is set, the box fits the SpriteRenderer's current sprite, else 1 x 1.
    public class BoxCollider2D : Collider2D
    {
        private bool m_SizeSet;
        private bool m_OffsetSet;
        private Vector2 m_Size = Vector2.one;
        private Vector2 m_Offset;

        public Vector2 size
        {
            get { return LocalSize; }
            set { m_Size = value; m_SizeSet = true; }
        }

        public override Vector2 offset
        {
            get { return LocalCenter; }
            set { m_Offset = value; m_OffsetSet = true; }
        }

        internal override Vector2 LocalSize
        {
            get
            {
                Vector2 c, s;
                if (m_SizeSet || !TryGetSpriteBox(out c, out s)) return m_Size;
                return s;
            }
        }

        internal override Vector2 LocalCenter
        {
            get
            {
                Vector2 c, s;
                if (m_OffsetSet || !TryGetSpriteBox(out c, out s)) return m_Offset;
                return c;
            }
        }
    }

    // The outline is the box of the SpriteRenderer's current sprite (1 x 1 without one).
    public class PolygonCollider2D : Collider2D
    {
        internal override Vector2 LocalSize
        {
            get { Vector2 c, s; TryGetSpriteBox(out c, out s); return s; }
        }

        internal override Vector2 LocalCenter
        {
            get { Vector2 c, s; TryGetSpriteBox(out c, out s); return c + offset; }
        }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        // Enabled colliders on active objects whose layer is in the mask and that hold the point,
        // by increasing z; an empty array when none.
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            return OverlapPointAll(point, DefaultRaycastLayers);
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (Collider2D col in Object.FindObjectsOfType<Collider2D>())
            {
                if (!col.isActiveAndEnabled) continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                if (col.OverlapPoint(point)) hits.Add(col);
            }
            return hits.OrderBy(c => c.transform.position.z).ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return OverlapPoint(point, DefaultRaycastLayers);
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            Collider2D[] all = OverlapPointAll(point, layerMask);
            return all.Length > 0 ? all[0] : null;
        }
    }
}
