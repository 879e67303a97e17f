// Stand-in for Unity (UnityEngine): AudioSource, a sound player's settings (data only; there is no sound).
namespace UnityEngine {
    /// <summary>A clip and how it would be played.</summary>
    public sealed class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f;
        public bool loop, playOnAwake = true, ignoreListenerVolume;
        public AudioRolloffMode rolloffMode;

        /// <summary>There is no sound card: nothing plays.</summary>
        public void Play() { }

        /// <summary>Plays the clip from a temporary object at the point, removed when the clip ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Object.Destroy(go, clip.length);
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
}
