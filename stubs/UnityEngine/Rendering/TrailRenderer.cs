// Stand-in for Unity (UnityEngine): TrailRenderer, a fading trail's look (data only).
namespace UnityEngine {
    /// <summary>A trail left behind a moving object for 'time' seconds.</summary>
    public sealed class TrailRenderer : Renderer {
        public float time = 5f, startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
    }
}
