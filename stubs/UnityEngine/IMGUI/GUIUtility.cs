// Stand-in for Unity (IMGUI): the clipboard.
namespace UnityEngine {
    /// <summary>The system clipboard; empty until something is copied (there is no desktop here).</summary>
    public static class GUIUtility {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
