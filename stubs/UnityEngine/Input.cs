// Stand-in for Unity's Input: no device; a key "pressed" with EngineLoop.PressKey reads as down
// during the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_queued = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        internal static void Press(KeyCode key) => s_queued.Add(key);
        internal static void BeginFrame() { s_down.Clear(); s_down.UnionWith(s_queued); s_queued.Clear(); }
        internal static void EndFrame() => s_down.Clear();
        internal static void Reset() { s_queued.Clear(); s_down.Clear(); }

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    }

    public enum KeyCode
    {
        None = 0, Escape = 27
    }
}
