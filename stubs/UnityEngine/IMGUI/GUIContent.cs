// Stand-in for Unity (IMGUI): the content of a GUI element.
namespace UnityEngine {
    /// <summary>Text shown by a GUI element.</summary>
    public class GUIContent {
        public static readonly GUIContent none = new GUIContent();

        public string text = "";
    }
}
