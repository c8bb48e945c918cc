// Stand-in for the engine's input (UnityEngine.Input): the host sets keys, mouse buttons, the
// mouse position, axes and buttons for the next step; down and up are worked out per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        LeftShift = 304, Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        static readonly HashSet<string> s_next = new HashSet<string>(), s_now = new HashSet<string>(), s_prev = new HashSet<string>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static Vector3 s_nextMouse, s_mouse;

        internal static void Reset() { s_next.Clear(); s_now.Clear(); s_prev.Clear(); s_axes.Clear(); s_nextMouse = s_mouse = Vector3.zero; }
        internal static void NextFrame()
        {
            s_prev.Clear(); s_prev.UnionWith(s_now);
            s_now.Clear(); s_now.UnionWith(s_next);
            s_mouse = s_nextMouse;
        }

        static string Key(KeyCode k) { return "key:" + (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9 ? ((int)k - 48).ToString() : k.ToString().ToLowerInvariant()); }
        static string Key(string name) { return "key:" + name.ToLowerInvariant(); }

        // the host's side, for the next step
        public static void SetKey(KeyCode key, bool held) { Set(Key(key), held); }
        public static void SetMouseButton(int button, bool held) { Set("mouse:" + button, held); }
        public static void SetMousePosition(Vector3 position) { s_nextMouse = position; }
        public static void SetButton(string name, bool held) { Set("button:" + name, held); }
        public static void SetAxis(string name, float value) { s_axes[name] = value; }
        static void Set(string id, bool held) { if (held) s_next.Add(id); else s_next.Remove(id); }

        static bool Down(string id) { return s_now.Contains(id) && !s_prev.Contains(id); }
        static bool Up(string id) { return !s_now.Contains(id) && s_prev.Contains(id); }

        public static bool GetKeyDown(KeyCode key) { return Down(Key(key)); }
        public static bool GetKeyDown(string name) { return Down(Key(name)); }
        public static bool GetMouseButton(int button) { return s_now.Contains("mouse:" + button); }
        public static bool GetMouseButtonDown(int button) { return Down("mouse:" + button); }
        public static bool GetMouseButtonUp(int button) { return Up("mouse:" + button); }
        public static bool GetButton(string name) { return s_now.Contains("button:" + name); }
        public static bool GetButtonDown(string name) { return Down("button:" + name); }
        public static float GetAxis(string name) { float v; return s_axes.TryGetValue(name, out v) ? v : 0f; }
        public static Vector3 mousePosition { get { return s_mouse; } }
    }
}
