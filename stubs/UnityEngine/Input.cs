// Stand-in for UnityEngine.Input and KeyCode: pointer and key state the host sets through StandIn
// (StandIn.Input.cs). A press counts in the frame that follows the host's call: "Down"/"Up" queries
// are true only while Time.frameCount equals that frame. No touches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        private const int ButtonCount = 3;

        private static Vector3 s_MousePosition;
        private static readonly bool[] s_ButtonHeld = new bool[ButtonCount];
        private static readonly int[] s_ButtonDownFrame = new int[ButtonCount];
        private static readonly int[] s_ButtonUpFrame = new int[ButtonCount];
        private static readonly Dictionary<KeyCode, int> s_KeyDownFrame = new Dictionary<KeyCode, int>();

        static Input()
        {
            StandIn.Resetting += Clear;
            Clear();
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        public static int touchCount { get { return 0; } }
        public static bool touchSupported { get { return false; } }
        public static bool mousePresent { get { return true; } }

        public static bool GetMouseButton(int button)
        {
            return InRange(button) && s_ButtonHeld[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return InRange(button) && s_ButtonDownFrame[button] == Time.frameCount;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return InRange(button) && s_ButtonUpFrame[button] == Time.frameCount;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int frame;
            if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2) return GetMouseButtonDown(key - KeyCode.Mouse0);
            return s_KeyDownFrame.TryGetValue(key, out frame) && frame == Time.frameCount;
        }

        // A host key press is a tap: the key is held only during its frame.
        public static bool GetKey(KeyCode key)
        {
            if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2) return GetMouseButton(key - KeyCode.Mouse0);
            return GetKeyDown(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2) return GetMouseButtonUp(key - KeyCode.Mouse0);
            // Keyboard keys never report a release here; only the three mouse buttons do. Unity
            // returns true in the frame a key is let go.
            return false;
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (int frame in s_KeyDownFrame.Values)
                    if (frame == Time.frameCount) return true;
                for (int b = 0; b < ButtonCount; b++)
                    if (s_ButtonDownFrame[b] == Time.frameCount) return true;
                return false;
            }
        }

        // ---- set by the host (StandIn) ----

        internal static void SetMousePosition(Vector3 position) { s_MousePosition = position; }

        internal static void SetMouseButton(int button, bool down)
        {
            if (!InRange(button)) throw new ArgumentOutOfRangeException("button", "mouse buttons are 0, 1 and 2");
            if (s_ButtonHeld[button] == down) return;
            s_ButtonHeld[button] = down;
            if (down) s_ButtonDownFrame[button] = NextFrame();
            else s_ButtonUpFrame[button] = NextFrame();
        }

        internal static void PressKey(KeyCode key)
        {
            s_KeyDownFrame[key] = NextFrame();
        }

        // The host acts between frames, so what it does is seen by the next frame's scripts.
        private static int NextFrame() { return Time.frameCount + 1; }

        private static bool InRange(int button) { return button >= 0 && button < ButtonCount; }

        private static void Clear()
        {
            s_MousePosition = Vector3.zero;
            for (int b = 0; b < ButtonCount; b++)
            {
                s_ButtonHeld[b] = false;
                s_ButtonDownFrame[b] = -1;
                s_ButtonUpFrame[b] = -1;
            }
            s_KeyDownFrame.Clear();
            StandIn.ClearDrag();
        }
    }
}
