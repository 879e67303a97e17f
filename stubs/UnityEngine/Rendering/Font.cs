// Stand-in for Unity (UnityEngine): Font, a typeface by name (no glyphs).
namespace UnityEngine {
    /// <summary>A font known by name and size.</summary>
    public sealed class Font : Object {
        /// <summary>The named system font; here always available.</summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font { name = fontname };
    }
}
