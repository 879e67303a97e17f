// Stand-in for Unity (UnityEngine): Texture2D, an image of pixels kept in memory.
namespace UnityEngine {
    /// <summary>An image whose pixels are kept; Apply would upload them.</summary>
    public sealed class Texture2D : Texture {
        readonly int w, h;
        readonly Color[] pixels;

        public Texture2D(int width, int height) { w = width; h = height; pixels = new Color[width * height]; }
        public override int width => w;
        public override int height => h;
        public void SetPixel(int x, int y, Color color) => pixels[y * w + x] = color;
        public void Apply() { }
    }
}
