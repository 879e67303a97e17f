// Stand-in for Unity (IMGUI): text styles for GUI calls.
namespace UnityEngine {
    /// <summary>Where text sits in its rectangle.</summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    /// <summary>Font weight and slant.</summary>
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    /// <summary>How text looks in one state of a style.</summary>
    public class GUIStyleState {
        public Color textColor;
    }

    /// <summary>Size, style, alignment and colour of GUI text, and whether it reads rich-text tags.</summary>
    public class GUIStyle {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool richText;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other) {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            richText = other.richText;
            normal.textColor = other.normal.textColor;
        }
    }
}
