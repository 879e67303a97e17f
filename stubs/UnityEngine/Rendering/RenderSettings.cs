// Stand-in for Unity (UnityEngine): RenderSettings, the scene's lighting settings (data only).
namespace UnityEngine {
    /// <summary>Ambient lighting settings; nothing is drawn.</summary>
    public static class RenderSettings {
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
    }
}
