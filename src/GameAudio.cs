using System;
using UnityEngine;

namespace WWFlyers {
	/// <summary>Persistent player audio preferences. SFX drives the master AudioListener so every
	/// audio source obeys it without wiring each source.</summary>
	public static class GameAudio {
		public static event Action Changed;

		// Separate volumes so the player can control sound effects independently from the music.
		public static float Sfx {
			get => PlayerPrefs.GetFloat("ww_sfx", 1f);
			set { PlayerPrefs.SetFloat("ww_sfx", Mathf.Clamp01(value)); Apply(); }
		}

		public static float Music {
			get => PlayerPrefs.GetFloat("ww_music", 0.7f);
			set { PlayerPrefs.SetFloat("ww_music", Mathf.Clamp01(value)); Apply(); }
		}

		/// <summary>Mutes music entirely, independent of the music volume.</summary>
		public static bool MusicMuted {
			// Only a stored 1 reads as muted.
			get => PlayerPrefs.GetInt("ww_music_muted", 0) == 1;
			set { PlayerPrefs.SetInt("ww_music_muted", value ? 1 : 0); Apply(); }
		}

		/// <summary>Effective music volume after the mute flag — what actual audio sources should use.</summary>
		public static float MusicLevel => MusicMuted ? 0f : Music;

		public static void Apply() {
			// AudioListener.volume scales all sound, music included: with Sfx 0.5 and MusicLevel
			// 0.7, music plays at 0.35.
			AudioListener.volume = Sfx;
			PlayerPrefs.Save();
			// Raised after saving, so handlers read the stored, clamped values.
			Changed?.Invoke();
		}
	}
}
