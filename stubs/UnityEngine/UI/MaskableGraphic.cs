// Stand-in for Unity (UI): a graphic that masks may clip.
namespace UnityEngine.UI {
    /// <summary>The base of images and text.</summary>
    public abstract class MaskableGraphic : Graphic { }
}
