// Stand-in for Unity (UnityEngine): Mesh, vertices, colours and triangles (data only).
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>Geometry data; only its bounds matter here.</summary>
    public sealed class Mesh : Object {
        readonly List<Vector3> vertices = new List<Vector3>();
        readonly List<Color32> colors = new List<Color32>();
        readonly List<int> triangles = new List<int>();
        public Bounds bounds { get; set; }

        public void SetVertices(List<Vector3> v) { vertices.Clear(); vertices.AddRange(v); }
        public void SetColors(List<Color32> c) { colors.Clear(); colors.AddRange(c); }
        public void SetTriangles(List<int> t, int submesh) { triangles.Clear(); triangles.AddRange(t); }
        /// <summary>Bounds become the box around the vertices.</summary>
        public void RecalculateBounds() {
            var b = new Bounds(vertices.Count > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }
}
