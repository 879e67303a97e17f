using UnityEngine;

namespace WWFlyers {
    /// <summary>
    /// Music that follows the match state: the title theme when returning to the lobby,
    /// and a battle track picked at random from battleMusic (avoiding back-to-back
    /// repeats) once a match is under way.
    /// </summary>
    public class MusicManager : MonoBehaviour {
        AudioSource src;
        /// <summary>
        /// Starts at a value no real state has, so the first Update always counts as a state
        /// change.
        /// </summary>
        MatchState last = (MatchState)(-1);
        const float TrackGain = 0.6f;
        AudioClip lastBattle;

        void Awake() {
            src = gameObject.AddComponent<AudioSource>();
            src.loop = true;
            src.playOnAwake = false;
            src.spatialBlend = 0f;
            // Ignoring listener volume keeps music governed only by the music level set in
            // Refresh.
            src.ignoreListenerVolume = true;
            GameAudio.Changed += Refresh;
            Refresh();
        }

        void OnDestroy() { GameAudio.Changed -= Refresh; }

        void Update() {
            MatchManager m = MatchManager.I;
            FxLibrary fx = FxLibrary.I;
            if (m == null || fx == null || Application.isBatchMode) return;
            // Work is done only on state changes, so a track is picked once per change, not every
            // frame.
            if (m.State == last) return;
            MatchState was = last;
            last = m.State;
            // Entering the lobby from any other state starts the title theme from its beginning.
            if (m.State == MatchState.None || m.State == MatchState.Lobby) {
                // Moving between None and Lobby keeps whatever is playing; only arriving from
                // another state restarts the theme.
                if (was != MatchState.None && was != MatchState.Lobby) Play(fx.titleMusic);
            } else if (m.State == MatchState.Playing) {
                AudioClip[] list = fx.battleMusic;
                if (list == null || list.Length == 0) return;
                AudioClip c = list[Random.Range(0, list.Length)];
                // With several tracks, up to 16 redraws avoid repeating the previous one; after
                // that a repeat is allowed.
                if (list.Length > 1) for (int tries = 0; tries < 16 && c == lastBattle; tries++) c = list[Random.Range(0, list.Length)];
                lastBattle = c;
                Play(c);
            }
        }

        void Play(AudioClip c) {
            if (c == null) return;
            src.clip = c;
            src.Play();
        }

        void Refresh() {
            // The final volume is the player's music level times 0.6, e.g. 0.5 gives 0.3.
            if (src != null) src.volume = GameAudio.MusicLevel * TrackGain;
        }
    }
}
