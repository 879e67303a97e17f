// Stand-in for Unity (UnityEngine): Light, a lamp's settings (data only).
namespace UnityEngine {
    /// <summary>A light source's settings; nothing is lit.</summary>
    public sealed class Light : Behaviour {
        public LightType type = LightType.Point;
        public float intensity = 1f, range = 10f;
        public Color color = Color.white;
        public int cullingMask = -1;
    }

    public enum LightType { Spot, Directional, Point }
}
