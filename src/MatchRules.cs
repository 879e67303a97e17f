using UnityEngine;

namespace WWFlyers
{
    // Match rules, persisted to PlayerPrefs.
    public static class MatchRules
    {
        public static bool FriendlyFire { get; set; } = false; // OFF: teammates never damage teammates
        public static void LoadPreferences()
        {
            // A missing key reads as 0, so friendly fire starts off; any stored value other than 1
            // also reads as off.
            FriendlyFire = PlayerPrefs.GetInt("ww_friendly_fire", 0) == 1;
        }
        public static void SavePreferences()
        {
            PlayerPrefs.SetInt("ww_friendly_fire", FriendlyFire ? 1 : 0);
            // Flushes to disk now so the setting survives a crash or forced quit before a normal
            // shutdown.
            PlayerPrefs.Save();
        }
    }
}
