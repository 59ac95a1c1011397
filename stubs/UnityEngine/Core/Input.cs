// Stand-in for UnityEngine.Input, KeyCode, Touch and TouchPhase (Unity engine, not available here): the host sets the
// pointer (mouse button 0) and keys between frames; button/key Down and Up hold for the one frame after the change.
// Off the editor (the phone) the pointer is also touch 0, as on the device (Began, Moved, Ended on the release frame).
// No axes.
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
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public sealed class Input
    {
        private static bool s_pointerPressed;
        private static Vector3 s_mousePosition;
        private static int s_pointerDownFrame = -1;
        private static int s_pointerUpFrame = -1;
        private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> s_keyDownFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> s_keyUpFrame = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get { return s_mousePosition; } }
        public static bool anyKey { get { return s_pointerPressed || s_keys.Count > 0; } }
        public static int touchCount { get { return !Application.isEditor && (s_pointerPressed || s_pointerUpFrame == Time.frameCount) ? 1 : 0; } }
        public static Touch[] touches { get { return touchCount > 0 ? new Touch[] { GetTouch(0) } : new Touch[0]; } }

        public static Touch GetTouch(int index)
        {
            Touch touch = new Touch();
            touch.position = s_mousePosition;
            touch.phase = s_pointerDownFrame == Time.frameCount ? TouchPhase.Began : s_pointerUpFrame == Time.frameCount ? TouchPhase.Ended : TouchPhase.Moved;
            return touch;
        }
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetMouseButton(int button) { return button == 0 && s_pointerPressed; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_pointerDownFrame == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_pointerUpFrame == Time.frameCount; }
        public static bool GetKey(KeyCode key) { return s_keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { int f; return s_keyDownFrame.TryGetValue(key, out f) && f == Time.frameCount; }
        public static bool GetKeyUp(KeyCode key) { int f; return s_keyUpFrame.TryGetValue(key, out f) && f == Time.frameCount; }

        /// <summary>Host: mouse button 0 (the finger) and the pointer position in screen pixels, for the next frame.</summary>
        public static void HostSetPointer(bool pressed, Vector3 screenPos)
        {
            s_mousePosition = screenPos;
            if (pressed == s_pointerPressed) return;
            s_pointerPressed = pressed;
            if (pressed) s_pointerDownFrame = Time.frameCount + 1;
            else s_pointerUpFrame = Time.frameCount + 1;
        }

        /// <summary>Host: a key held or released, for the next frame (Escape is the phone's back button).</summary>
        public static void HostSetKey(KeyCode key, bool down)
        {
            if (down == s_keys.Contains(key)) return;
            if (down) { s_keys.Add(key); s_keyDownFrame[key] = Time.frameCount + 1; }
            else { s_keys.Remove(key); s_keyUpFrame[key] = Time.frameCount + 1; }
        }

        internal static void ResetState()
        {
            s_pointerPressed = false; s_mousePosition = Vector3.zero;
            s_pointerDownFrame = s_pointerUpFrame = -1;
            s_keys.Clear(); s_keyDownFrame.Clear(); s_keyUpFrame.Clear();
        }
    }
}
