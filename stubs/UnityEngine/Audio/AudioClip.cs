// Stand-in for Unity (UnityEngine): AudioClip, a sound's length (no samples are played).
namespace UnityEngine {
    /// <summary>A sound asset; only its length matters here.</summary>
    public sealed class AudioClip : Object {
        int samples, frequency;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A silent clip of lengthSamples samples at frequency per second.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }
}
