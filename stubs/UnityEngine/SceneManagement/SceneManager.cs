// Stand-in for Unity (UnityEngine.SceneManagement): SceneManager; the one scene is built in code and loaded once.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement {
    /// <summary>Tells listeners when the game's only scene has loaded.</summary>
    public static class SceneManager {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseLoaded() => sceneLoaded?.Invoke(new Scene(), LoadSceneMode.Single);
        internal static void Reset() => sceneLoaded = null;
    }

    public enum LoadSceneMode { Single, Additive }
}
