// Stand-in host API (part of UnityEngine.StandIn) for input and inspector-wired events: the host
// names the object it clicks or drags (the EventSystem's raycast is not modelled); every enabled
// component with the matching handler interface on that object gets the event (when the named object
// has none, the first parent that has one gets it, as Unity bubbles pointer events). Mouse position and
// buttons and key presses are kept for code that polls Input: a press counts in the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class StandIn
    {
        private static GameObject s_DragTarget;
        private static PointerEventData s_DragData;

        // Called when the Input state resets (StandIn.Resetting).
        internal static void ClearDrag() { s_DragTarget = null; s_DragData = null; }

        // ---- polled input ----

        public static Vector3 MousePosition
        {
            get { return Input.mousePosition; }
            set { Input.SetMousePosition(value); }
        }

        public static void SetMouseButton(int button, bool down) { Input.SetMouseButton(button, down); }

        // Input.GetKeyDown(key) is true during the next frame.
        public static void PressKey(KeyCode key) { Input.PressKey(key); }

        // ---- pointer events on a named object ----

        // Pointer down, up and click at the object's screen point (see ScreenPointOf).
        public static PointerEventData Press(GameObject go)
        {
            PointerEventData data = PointerDown(go);
            Send<IPointerUpHandler>(go, data, (h, e) => h.OnPointerUp(e));
            Send<IPointerClickHandler>(go, data, (h, e) => h.OnPointerClick(e));
            return data;
        }

        public static PointerEventData Click(GameObject go)
        {
            PointerEventData data = NewPointer(go, ScreenPointOf(go));
            Send<IPointerClickHandler>(go, data, (h, e) => h.OnPointerClick(e));
            return data;
        }

        public static PointerEventData PointerDown(GameObject go)
        {
            PointerEventData data = NewPointer(go, ScreenPointOf(go));
            Send<IPointerDownHandler>(go, data, (h, e) => h.OnPointerDown(e));
            return data;
        }

        public static PointerEventData PointerUp(GameObject go)
        {
            PointerEventData data = NewPointer(go, ScreenPointOf(go));
            Send<IPointerUpHandler>(go, data, (h, e) => h.OnPointerUp(e));
            return data;
        }

        // A whole drag: begin at fromScreen, then per frame move the pointer a step toward toScreen,
        // call OnDrag and run one frame, then end. Mouse button 0 is held meanwhile.
        public static PointerEventData Drag(GameObject go, Vector2 fromScreen, Vector2 toScreen, int frames = 10)
        {
            if (frames < 1) throw new ArgumentOutOfRangeException("frames", "a drag takes at least one frame");
            PointerEventData data = BeginDrag(go, fromScreen);
            for (int i = 1; i <= frames; i++)
            {
                float k = (float)i / frames;
                DragTo(new Vector2(fromScreen.x + (toScreen.x - fromScreen.x) * k, fromScreen.y + (toScreen.y - fromScreen.y) * k));
                Step();
            }
            EndDrag();
            return data;
        }

        // Step-by-step drags: BeginDrag, any number of DragTo (with Step between as the host likes), EndDrag.
        public static PointerEventData BeginDrag(GameObject go, Vector2 fromScreen)
        {
            if (go == null) throw new ArgumentNullException("go");
            if (s_DragData != null) EndDrag();
            MousePosition = fromScreen;
            SetMouseButton(0, true);
            PointerEventData data = NewPointer(go, fromScreen);
            s_DragTarget = HandlerObject<IDragHandler>(go) ?? HandlerObject<IBeginDragHandler>(go) ?? HandlerObject<IEndDragHandler>(go) ?? go;
            s_DragData = data;
            data.pointerDrag = s_DragTarget;
            SendHere<IBeginDragHandler>(s_DragTarget, data, (h, e) => h.OnBeginDrag(e));
            data.dragging = true; // as in Unity: false during OnBeginDrag, true from the first OnDrag
            return data;
        }

        public static PointerEventData DragTo(Vector2 screen)
        {
            PointerEventData data = CurrentDrag();
            data.delta = screen - data.position;
            data.position = screen;
            MousePosition = screen;
            SendHere<IDragHandler>(s_DragTarget, data, (h, e) => h.OnDrag(e));
            return data;
        }

        // Ends the drag where the pointer is (the release frame has no movement: delta is zero).
        public static PointerEventData EndDrag()
        {
            PointerEventData data = CurrentDrag();
            GameObject target = s_DragTarget;
            ClearDrag();
            data.delta = Vector2.zero;
            SetMouseButton(0, false);
            SendHere<IEndDragHandler>(target, data, (h, e) => h.OnEndDrag(e));
            data.dragging = false;
            return data;
        }

        // The drag in progress (BeginDrag without EndDrag), or null.
        public static PointerEventData CurrentDragData { get { return s_DragData; } }

        // ---- inspector-wired (persistent) listeners ----

        public static void AddPersistentListener(UnityEventBase evt, Action call)
        {
            if (evt == null) throw new ArgumentNullException("evt", "the UnityEvent field is null");
            evt.AddPersistent(call);
        }

        public static void AddPersistentListener<T>(UnityEvent<T> evt, Action<T> call)
        {
            if (evt == null) throw new ArgumentNullException("evt", "the UnityEvent field is null");
            evt.AddPersistent(call);
        }

        // ---- helpers ----

        // Where the pointer is for a named object: its position mapped through Camera.main (UI and
        // sprites alike); with no main camera, a UI object's position is in screen pixels, and any
        // other object gives the current mouse position.
        public static Vector2 ScreenPointOf(GameObject go)
        {
            if (go == null) throw new ArgumentNullException("go");
            Camera cam = Camera.main;
            if (cam != null) return cam.WorldToScreenPoint(go.transform.position);
            if (go.transform is RectTransform) return go.transform.position;
            return Input.mousePosition;
        }

        private static PointerEventData NewPointer(GameObject go, Vector2 screen)
        {
            if (go == null) throw new ArgumentNullException("go");
            MousePosition = screen;
            PointerEventData data = new PointerEventData();
            data.position = screen;
            data.pressPosition = screen;
            data.pointerPress = go;
            return data;
        }

        private static PointerEventData CurrentDrag()
        {
            if (s_DragData == null) throw new InvalidOperationException("no drag in progress: call StandIn.BeginDrag first");
            return s_DragData;
        }

        // Components of go that take the event now: enabled behaviours (or plain components) of an
        // active object.
        private static List<T> Receivers<T>(GameObject go) where T : class
        {
            List<T> list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (T handler in go.GetComponents<T>())
            {
                Behaviour b = handler as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                if (handler is Object o && !o) continue;
                list.Add(handler);
            }
            return list;
        }

        // go itself or the first parent with a receiver for T.
        private static GameObject HandlerObject<T>(GameObject go) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (Receivers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }

        private static void Send<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call) where T : class
        {
            GameObject target = HandlerObject<T>(go);
            if (target != null) SendHere(target, data, call);
        }

        private static void SendHere<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call) where T : class
        {
            foreach (T handler in Receivers<T>(go))
            {
                // a handler may disable or destroy a later one
                Behaviour b = handler as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                call(handler, data);
            }
        }
    }
}
