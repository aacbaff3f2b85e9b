// Stand-in for Unity's Input: no device, so no key is ever down.
namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => false;
    }

    public enum KeyCode
    {
        None = 0, Escape = 27
    }
}
