// Stand-in for UnityEngine.EventSystems: the pointer event data, the handler interfaces and an
// EventSystem that answers IsPointerOverGameObject from the UI graphics' screen rects. The raycast
// that picks the object under the pointer is not modelled: the host names the object (StandIn.Click,
// StandIn.Drag and friends in StandIn.Input.cs).
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }

        public bool used { get; private set; }
        public void Use() { used = true; }
        protected EventSystem eventSystem { get { return m_EventSystem; } }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public PointerEventData() : base(null) { }

        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }

        public override string ToString()
        {
            return "position " + position + ", pressPosition " + pressPosition + ", delta " + delta + ", dragging " + dragging;
        }
    }

    public class EventSystem : MonoBehaviour
    {
        private static EventSystem s_Fallback;

        // The enabled EventSystem of the live world; when a scene has none, a detached one (on no
        // GameObject, so the world is left as it is) so code can always ask it.
        public static EventSystem current
        {
            get
            {
                foreach (EventSystem es in Object.FindObjectsOfType<EventSystem>())
                    if (es.isActiveAndEnabled) return es;
                if (s_Fallback == null) s_Fallback = new EventSystem();
                return s_Fallback;
            }
            set { }
        }

        public bool IsPointerOverGameObject()
        {
            return RaycastGraphic(Input.mousePosition) != null;
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return IsPointerOverGameObject();
        }

        // An active, enabled raycast-target Graphic whose world rect holds the point (mapped through
        // Camera.main when there is one), or null;
        // ICanvasRaycastFilter components on its object or its parents may let the point through
        // (as Unity's Graphic.Raycast: a dragged BaseTool lets hits through its child images too).
        internal static Graphic RaycastGraphic(Vector2 screenPoint)
        {
            Camera cam = Camera.main;
            Vector2 world = cam != null ? (Vector2)cam.ScreenToWorldPoint(screenPoint) : screenPoint;
            foreach (Graphic g in Object.FindObjectsOfType<Graphic>())
            {
                if (g.isActiveAndEnabled && g.raycastTarget && g.ContainsWorldPoint(world) && PassesFilters(g, screenPoint))
                    return g;
            }
            return null;
        }

        private static bool PassesFilters(Graphic g, Vector2 screenPoint)
        {
            for (Transform t = g.transform; t != null; t = t.parent)
            {
                foreach (ICanvasRaycastFilter filter in t.GetComponents<ICanvasRaycastFilter>())
                {
                    Behaviour b = filter as Behaviour;
                    if (b != null && !b.isActiveAndEnabled) continue;
                    if (!filter.IsRaycastLocationValid(screenPoint, null)) return false;
                }
            }
            return true;
        }
    }
}
