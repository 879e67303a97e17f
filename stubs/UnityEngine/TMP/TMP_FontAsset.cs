// Stand-in for Unity (TextMeshPro): a font asset made from a font.
using UnityEngine;

namespace TMPro {
    /// <summary>A text font; nothing is drawn, so it only carries its source font's name.</summary>
    public class TMP_FontAsset : Object {
        public static TMP_FontAsset CreateFontAsset(Font font) => new TMP_FontAsset { name = font.name };
    }
}
