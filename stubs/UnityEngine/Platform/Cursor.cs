// Stand-in for Unity (UnityEngine): Cursor, the mouse pointer's lock and visibility.
namespace UnityEngine {
    /// <summary>Whether the pointer is locked to the window centre and shown.</summary>
    public static class Cursor {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum CursorLockMode { None, Locked, Confined }
}
