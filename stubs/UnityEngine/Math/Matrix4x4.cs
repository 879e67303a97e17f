// Stand-in for Unity (UnityEngine): Matrix4x4, a 4x4 transform matrix (only scaling matrices are made).
using System;

namespace UnityEngine {
    /// <summary>A 4x4 matrix; the scripts make scaling matrices for GUI.matrix, which nothing draws with.</summary>
    [Serializable]
    public struct Matrix4x4 {
        public float m00, m11, m22, m33;

        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4 { m00 = v.x, m11 = v.y, m22 = v.z, m33 = 1f };
    }
}
