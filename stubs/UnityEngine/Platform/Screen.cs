// Stand-in for Unity (UnityEngine): Screen, the player window (1920x1080 until resized).
namespace UnityEngine {
    /// <summary>The game window's size.</summary>
    public static class Screen {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static void SetResolution(int width, int height, FullScreenMode mode) {
            Screen.width = width; Screen.height = height;
        }

        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
}
