// Stand-in for Unity (UnityEngine): MeshRenderer, draws the MeshFilter's mesh (data only).
namespace UnityEngine {
    /// <summary>Draws the mesh of the MeshFilter beside it; its bounds are that mesh's, in world space.</summary>
    public sealed class MeshRenderer : Renderer {
        public override Bounds bounds {
            get {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? mesh.bounds.ToWorld(transform) : base.bounds;
            }
        }
    }
}
