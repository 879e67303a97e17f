// Stand-in for Unity (UnityEngine): Application, facts about the running player.
using UnityStandIn;

namespace UnityEngine {
    /// <summary>The running player: a Linux build, batch mode from the command line.</summary>
    public static class Application {
        public static bool isBatchMode => System.Array.IndexOf(Host.Args, "-batchmode") >= 0;
        public static bool isEditor => false;
        /// <summary>The game assembly's version, Major.Minor.Build, set at boot.</summary>
        public static string version { get; internal set; } = "";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static void Quit() => Host.QuitRequested = true;
        /// <summary>No browser here: the address is written to the log.</summary>
        public static void OpenURL(string url) => Host.Log.WriteLine(url);
    }
}
