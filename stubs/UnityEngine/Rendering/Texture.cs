// Stand-in for Unity (UnityEngine): Texture, an image's size (data only).
namespace UnityEngine {
    /// <summary>Base of images: width and height.</summary>
    public class Texture : Object {
        public virtual int width { get; }
        public virtual int height { get; }
    }
}
