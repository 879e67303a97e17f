// Stand-in for Unity (IMGUI): the default GUI styles.
namespace UnityEngine {
    /// <summary>The styles GUI calls start from.</summary>
    public class GUISkin {
        public GUIStyle label { get; } = new GUIStyle { normal = { textColor = Color.white } };
    }
}
