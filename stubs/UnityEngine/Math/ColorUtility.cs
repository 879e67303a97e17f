// Stand-in for Unity (UnityEngine): ColorUtility, colours as HTML hex strings.
namespace UnityEngine {
    /// <summary>Colour to hex text, as rich-text colour tags use it.</summary>
    public static class ColorUtility {
        /// <summary>"RRGGBB" in upper-case hex.</summary>
        public static string ToHtmlStringRGB(Color color) {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }
    }
}
