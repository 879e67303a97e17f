using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Windowed vs fullscreen as a persisted choice instead of a hard-coded FullScreenWindow.
    /// </summary>
    public static class DisplayMode
    {
        const string PrefKey = "ww_windowed";

        public static bool Windowed
        {
            // An unset preference reads as 0, so fullscreen is the default.
            get => PlayerPrefs.GetInt(PrefKey, 0) == 1;
            // Saved at once so the choice survives a crash or a forced quit.
            private set { PlayerPrefs.SetInt(PrefKey, value ? 1 : 0); PlayerPrefs.Save(); }
        }

        public static void Apply()
        {
            // Doesn't touch the editor's game view or a headless run.
            if (Application.isEditor || Application.isBatchMode) return;
            if (Windowed)
            {
                // Keep the window smaller than the display so it stays fully on-screen.
                int w = Mathf.Min(1600, Display.main.systemWidth - 80);
                int h = Mathf.Min(900, Display.main.systemHeight - 120);
                Screen.SetResolution(w, h, FullScreenMode.Windowed);
            }
            else
                Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
        }

        public static void Toggle() { Windowed = !Windowed; Apply(); }
        public static string Label() => "DISPLAY: " + (Windowed ? "WINDOWED" : "FULLSCREEN");
    }
}
