// Stand-in for the engine's legacy input (UnityEngine): no device; keys, buttons, axes and the mouse read a state that tests or the example set through the Set* methods.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Holds only some of Unity's keys, and its numeric values differ from Unity's, so key numbers
    /// cast to and from int do not carry over.
    /// </summary>
    public enum KeyCode
    {
        None,
        Backspace, Return, Space, Plus, Minus, KeypadPlus, KeypadMinus, LeftShift, RightShift,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        Escape, LeftControl, UpArrow, DownArrow, LeftArrow, RightArrow, PageUp, PageDown,
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState = CursorLockMode.None;
        public static Texture2D texture { get; private set; }
        public static Vector2 hotspot { get; private set; }

        /// <summary>
        /// cursorMode is ignored here; Unity uses it to pick between the hardware cursor and a
        /// software-drawn cursor.
        /// </summary>
        public static void SetCursor(Texture2D newTexture, Vector2 newHotspot, CursorMode cursorMode)
        {
            texture = newTexture;
            hotspot = newHotspot;
        }
    }

    public static class Input
    {
        // A key's state and the frame in which it last changed; Down/Up hold during the frame after the change.
        class Change { public bool down; public int frame = int.MinValue; }

        static readonly Dictionary<KeyCode, Change> keys = new Dictionary<KeyCode, Change>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string typed = "";
        static int typedFrame = int.MinValue;

        public static Vector3 mousePosition { get; private set; }

        // The frame that a change made now is first seen in: the next Host.Step.
        static int NextFrame => Time.frameCount + 1;
        static bool ThisFrame(int frame) => frame == Time.frameCount;

        public static void SetKey(KeyCode key, bool down)
        {
            if (!keys.TryGetValue(key, out Change c)) keys[key] = c = new Change();
            if (c.down == down) return;
            c.down = down;
            c.frame = NextFrame;
        }

        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void SetMousePosition(Vector3 position) => mousePosition = position;

        // Text typed for the next frame.
        public static void SetInputString(string text)
        {
            typed = text ?? "";
            typedFrame = NextFrame;
        }

        public static void Reset()
        {
            keys.Clear();
            axes.Clear();
            typed = "";
            typedFrame = int.MinValue;
            mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) => keys.TryGetValue(key, out Change c) && c.down;
        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out Change c) && c.down && ThisFrame(c.frame);
        public static bool GetKeyUp(KeyCode key) => keys.TryGetValue(key, out Change c) && !c.down && ThisFrame(c.frame);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>
        /// An axis that was never set reads as 0 here, unlike Unity, which throws for an axis name
        /// that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static bool anyKeyDown => keys.Any(k => k.Value.down && ThisFrame(k.Value.frame));
        public static string inputString => ThisFrame(typedFrame) ? typed : "";
    }
}
