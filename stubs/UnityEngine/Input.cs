// Stand-in for UnityEngine.Input (headless): a device that the start feeds, one frame of touches, mouse and keys at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        class FrameInput { public bool HasPointer; public Vector2 Position; public Vector2? Second; public TouchPhase Phase; public KeyCode[] Keys; }

        static readonly Queue<FrameInput> queue = new Queue<FrameInput>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];
        internal static int PressFrame = -1; // the last frame in which a finger (or the mouse button) went down
        static Vector2 lastPosition, lastSecond;
        static bool mouseHeld, mouseDown, mouseUp;
        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static int touchCount { get { return current.Length; } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static Vector3 mousePosition { get { return new Vector3(lastPosition.x, lastPosition.y, 0f); } }
        /// <summary>
        /// Only button 0, fed by the queued pointer, can be pressed here, so every other button
        /// reads false, whereas Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyOf(name)); }

        // Unity's key names: "a".."z", "0".."9", "escape", "space", "return", ...
        static KeyCode KeyOf(string name)
        {
            KeyCode k;
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            // Names are matched to KeyCode member names ignoring case, so Unity key names spelled
            // differently, such as "up" or "left shift", throw here though Unity accepts them.
            if (!System.Enum.TryParse(name, true, out k)) throw new System.ArgumentException("Input Key named: " + name + " is unknown");
            return k;
        }

        // ---- the device side, used by the start and the tests ----
        public static bool Pending { get { return queue.Count > 0; } }

        // One frame with one finger (also the left mouse button) at a screen position in the given phase, and a second finger in the same phase if given.
        public static void QueuePointer(Vector2 screenPosition, TouchPhase phase, Vector2? second = null)
        {
            queue.Enqueue(new FrameInput { HasPointer = true, Position = screenPosition, Second = second, Phase = phase });
        }

        // A key pressed for one frame, released in the next.
        public static void QueueKey(KeyCode key)
        {
            queue.Enqueue(new FrameInput { Keys = new[] { key } });
            queue.Enqueue(new FrameInput());
        }

        internal static void Reset()
        {
            queue.Clear(); held.Clear(); down.Clear(); up.Clear();
            PressFrame = -1;
            current = new Touch[0];
            lastPosition = Vector2.zero;
            mouseHeld = mouseDown = mouseUp = false;
        }

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            mouseDown = mouseUp = false;
            var f = queue.Count > 0 ? queue.Dequeue() : new FrameInput();
            foreach (var k in held) if (f.Keys == null || System.Array.IndexOf(f.Keys, k) < 0) up.Add(k);
            held.ExceptWith(up);
            if (f.Keys != null) foreach (var k in f.Keys) if (held.Add(k)) down.Add(k);
            if (f.HasPointer)
            {
                current = new[] { Finger(0, f.Position, lastPosition, f.Phase) };
                if (f.Second.HasValue) current = new[] { current[0], Finger(1, f.Second.Value, lastSecond, f.Phase) };
                lastPosition = f.Position;
                lastSecond = f.Second ?? lastSecond;
                bool pressed = f.Phase != TouchPhase.Ended && f.Phase != TouchPhase.Canceled;
                mouseDown = pressed && !mouseHeld;
                mouseUp = !pressed && mouseHeld;
                mouseHeld = pressed;
                if (f.Phase == TouchPhase.Began) PressFrame = Time.frameCount;
            }
            else
            {
                current = new Touch[0];
                if (mouseHeld) { mouseUp = true; mouseHeld = false; }
            }
        }

        static Touch Finger(int id, Vector2 position, Vector2 last, TouchPhase phase)
        {
            var delta = phase == TouchPhase.Began ? Vector2.zero : position - last;
            // tapCount is always 1 here, whereas Unity counts quick successive taps.
            return new Touch { fingerId = id, position = position, deltaPosition = delta, deltaTime = Time.deltaTime, tapCount = 1, phase = phase };
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, Mouse0 = 323, Mouse1 = 324
    }
}
