// Stand-in for Unity (UnityEngine): LineRenderer, a polyline's points and look (data only).
using System;

namespace UnityEngine {
    /// <summary>A line through positionCount points.</summary>
    public sealed class LineRenderer : Renderer {
        public float startWidth = 1f, endWidth = 1f;
        public int numCapVertices;
        public Color startColor = Color.white, endColor = Color.white;
        Vector3[] points = new Vector3[0];

        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }
}
