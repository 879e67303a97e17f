// Stand-in for Unity (UnityEngine): RuntimePlatform, the kinds of player.
namespace UnityEngine {
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }
}
