// Stand-in for Unity (UI): a flat-coloured image.
namespace UnityEngine.UI {
    /// <summary>A rectangle in its colour (no sprites are drawn headless).</summary>
    public class Image : MaskableGraphic { }
}
