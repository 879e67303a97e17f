// Stand-in for Unity (UnityEngine.SceneManagement): Scene, a loaded scene.
namespace UnityEngine.SceneManagement {
    /// <summary>A loaded scene; the game has one, built in code.</summary>
    public struct Scene { }
}
