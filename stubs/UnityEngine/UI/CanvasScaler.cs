// Stand-in for Unity (UI): scales a canvas to the screen size.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    /// <summary>Canvas scale: with ScaleWithScreenSize, the screen against referenceResolution,
    /// blending width and height logarithmically by matchWidthOrHeight.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight;

        /// <summary>Canvas units to screen pixels.</summary>
        internal float Scale => uiScaleMode != ScaleMode.ScaleWithScreenSize ? 1f : System.MathF.Pow(2f, Mathf.Lerp(
            System.MathF.Log2(Screen.width / referenceResolution.x), System.MathF.Log2(Screen.height / referenceResolution.y), matchWidthOrHeight));
    }
}
