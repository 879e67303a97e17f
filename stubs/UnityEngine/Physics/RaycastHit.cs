// Stand-in for Unity (UnityEngine): RaycastHit, where a ray struck a collider.
namespace UnityEngine {
    /// <summary>The point, surface normal, distance and collider of a ray hit.</summary>
    public struct RaycastHit {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }
}
