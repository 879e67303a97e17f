using UnityEngine;

namespace WWFlyers {
    /// Sets the trilight ambient colours at runtime, after the first scene and every later scene load.
    public static class AmbientFix {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Init() {
            if (Application.isBatchMode) return;
            Apply();
            // Reapplied on every load, because each scene's lighting settings replace these
            // colours; the subscription is never removed.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (s, m) => Apply();
        }

        static void Apply() {
            RenderSettings.ambientSkyColor = new Color(0.50f, 0.56f, 0.65f);
            RenderSettings.ambientEquatorColor = new Color(0.42f, 0.44f, 0.45f);
            RenderSettings.ambientGroundColor = new Color(0.30f, 0.26f, 0.20f);
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        }
    }
}
