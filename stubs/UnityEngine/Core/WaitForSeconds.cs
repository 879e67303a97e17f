// Stand-in for Unity (UnityEngine): WaitForSeconds, a coroutine pause in scaled game time.
namespace UnityEngine {
    /// <summary>Holds a coroutine back for the given seconds of Time.time.</summary>
    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
