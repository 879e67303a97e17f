// Stand-in for Unity (UnityEngine): Display, the monitor the player runs on (1920x1080).
namespace UnityEngine {
    /// <summary>A monitor and its native resolution.</summary>
    public sealed class Display {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }
}
