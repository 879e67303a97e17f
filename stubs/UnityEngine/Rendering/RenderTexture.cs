// Stand-in for Unity (UnityEngine): RenderTexture, an image a camera draws into (data only).
namespace UnityEngine {
    /// <summary>A camera's drawing target; its size is what matters here.</summary>
    public sealed class RenderTexture : Texture {
        readonly int w, h;
        public int antiAliasing = 1;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; }
        public override int width => w;
        public override int height => h;
        public void Release() { }
    }

    public enum RenderTextureFormat { ARGB32 }
}
