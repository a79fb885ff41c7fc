// Stand-in for the Unity engine's Input (mouse, keys, axes, touches): no device is read; the host or a test sets the state between frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32, Alpha1 = 49, A = 97, B = 98, D = 100, G = 103, O = 111, P = 112, S = 115, W = 119,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    /// <summary>
    /// Input state is set by the host between frames: a key or button set down reads as "down" during the next frame
    /// only, and held until set up again; "up" likewise reads during the frame after it was released.
    /// </summary>
    public static partial class Input
    {
        private static readonly Dictionary<KeyCode, (bool held, int changedAt)> keys = new Dictionary<KeyCode, (bool, int)>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        public static int touchCount => touchList.Length;
        public static Touch GetTouch(int index) => touchList[index];

        /// <summary>Host: the touches of the coming frames.</summary>
        public static void SetTouches(params Touch[] value) => touchList = (Touch[])(value ?? new Touch[0]).Clone();

        /// <summary>Host: presses or releases a key.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (keys.TryGetValue(key, out var k) && k.held == down) return;
            keys[key] = (down, Time.frameCount);
        }

        /// <summary>Host: presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);

        /// <summary>Host: the value an axis reads ("Horizontal", "Mouse X", "Mouse ScrollWheel"...).</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out var k) && k.held;
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var k) && k.held && k.changedAt + 1 == Time.frameCount;
        private static bool GetKeyUp(KeyCode key) => keys.TryGetValue(key, out var k) && !k.held && k.changedAt + 1 == Time.frameCount;

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>A value the host set, else, as the engine's default input settings map them, the arrow and WASD keys for Horizontal and Vertical.</summary>
        public static float GetAxis(string axisName)
        {
            if (axes.TryGetValue(axisName, out var v)) return v;
            float Keys(KeyCode plus, KeyCode plus2, KeyCode minus, KeyCode minus2) => (GetKey(plus) || GetKey(plus2) ? 1f : 0f) - (GetKey(minus) || GetKey(minus2) ? 1f : 0f);
            if (axisName == "Horizontal") return Keys(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
            if (axisName == "Vertical") return Keys(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
            return 0f;
        }

        /// <summary>Clears every key, button, axis and touch.</summary>
        public static void ResetInputAxes()
        {
            keys.Clear();
            axes.Clear();
            touchList = new Touch[0];
        }
    }
}
