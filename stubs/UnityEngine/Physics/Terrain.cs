// Stand-in for Unity (UnityEngine): Terrain; the battlefield has none (activeTerrain is null, the ground is flat at 0).
namespace UnityEngine {
    /// <summary>A heightmap ground; none exists here.</summary>
    public sealed class Terrain : Behaviour {
        public static Terrain activeTerrain => null;
        public float SampleHeight(Vector3 worldPosition) => 0f;
    }
}
