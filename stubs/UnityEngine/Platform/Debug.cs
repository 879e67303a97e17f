// Stand-in for Unity (UnityEngine): Debug, log lines written to the host's log as they happen.
using System;
using UnityStandIn;

namespace UnityEngine {
    /// <summary>Writes log lines to Host.Log.</summary>
    public static class Debug {
        public static void Log(object message) => Host.Log.WriteLine(message);
        public static void LogWarning(object message) => Host.Log.WriteLine(message);
        public static void LogException(Exception exception) => Host.Log.WriteLine(exception);
    }
}
