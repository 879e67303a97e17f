// Stand-in for Unity (TextMeshPro): a text element and its settings.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
    /// <summary>Where text sits in its rectangle.</summary>
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    /// <summary>Text styles, combinable.</summary>
    [System.Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

    /// <summary>What happens to text that does not fit.</summary>
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    /// <summary>Text with rich-text tags; the screen print shows it with the tags removed.</summary>
    public abstract class TMP_Text : MaskableGraphic {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool richText = true;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public float lineSpacing;
        public bool enableAutoSizing;
        public float fontSizeMin;
        public float fontSizeMax;
        public float outlineWidth;
        public Color32 outlineColor;
    }
}
