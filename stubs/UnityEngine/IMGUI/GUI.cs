// Stand-in for Unity (IMGUI): immediate-mode drawing, recorded as text for the screen print.
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine {
    /// <summary>Drawing calls made from OnGUI. Each frame's label and box texts are kept, in call
    /// order, for the screen print; textures draw nothing.</summary>
    public static class GUI {
        /// <summary>The texts drawn since the last StandInUiHooks.BeginGui.</summary>
        internal static readonly List<string> drawn = new List<string>();

        public static Color color = Color.white;
        public static Matrix4x4 matrix;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(style.richText ? Commands.Untagged(text) : text);
        public static void Box(Rect position, GUIContent content) => drawn.Add(content.text);
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
