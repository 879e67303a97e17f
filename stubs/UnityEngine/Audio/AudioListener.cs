// Stand-in for Unity (UnityEngine): AudioListener, the ears of the scene and the master volume.
namespace UnityEngine {
    /// <summary>The listener; its static volume scales every sound.</summary>
    public sealed class AudioListener : Behaviour {
        public static float volume { get; set; } = 1f;
    }
}
