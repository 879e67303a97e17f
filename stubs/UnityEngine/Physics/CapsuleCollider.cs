// Stand-in for Unity (UnityEngine): CapsuleCollider, a pill shape along one local axis.
using System;

namespace UnityEngine {
    /// <summary>A capsule of 'height' along axis 'direction' (0 x, 1 y, 2 z) with round ends of 'radius'.</summary>
    public sealed class CapsuleCollider : Collider {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;

        Vector3 LocalAxis => direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;

        internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2f + LocalAxis * MathF.Max(0f, height - radius * 2f));

        /// <summary>Tests the side (a cylinder between the end centres) and the two round ends; origins inside miss.</summary>
        internal override bool Intersect(Placement place, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) {
            float[] k = { place.scale.x, place.scale.y, place.scale.z };
            float r = radius * MathF.Max(k[(direction + 1) % 3], k[(direction + 2) % 3]), len = MathF.Max(0f, height * k[direction] - 2f * r);
            var u = place.rotation * LocalAxis;
            var a = place.Point(center) - u * (len * 0.5f);
            distance = float.PositiveInfinity; normal = Vector3.zero;
            var m = origin - a;
            if ((m - u * Mathf.Clamp(Vector3.Dot(m, u), 0f, len)).sqrMagnitude <= r * r) return false;
            Vector3 mp = m - u * Vector3.Dot(m, u), dp = dir - u * Vector3.Dot(dir, u);
            float A = dp.sqrMagnitude, B = Vector3.Dot(mp, dp), C = mp.sqrMagnitude - r * r, disc = B * B - A * C;
            if (A > 1e-12f && disc >= 0f) {
                float t = (-B - MathF.Sqrt(disc)) / A, s = Vector3.Dot(m + dir * t, u);
                if (t >= 0f && s >= 0f && s <= len) { distance = t; normal = (m + dir * t - u * s).normalized; }
            }
            foreach (var end in new[] { a, a + u * len })
                if (SphereCollider.Ball(end, r, origin, dir, out float t, out var n) && t < distance) { distance = t; normal = n; }
            return distance < float.PositiveInfinity;
        }
    }
}
