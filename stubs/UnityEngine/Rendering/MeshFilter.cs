// Stand-in for Unity (UnityEngine): MeshFilter, holds the mesh a MeshRenderer draws.
namespace UnityEngine {
    /// <summary>The mesh of an object.</summary>
    public sealed class MeshFilter : Component {
        public Mesh sharedMesh;
    }
}
