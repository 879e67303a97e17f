// Stand-in for Unity (UI): shows a texture.
namespace UnityEngine.UI {
    /// <summary>Shows a texture, such as a render texture.</summary>
    public class RawImage : MaskableGraphic {
        public Texture texture;
    }
}
