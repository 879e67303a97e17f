// Stand-in for Unity (UnityEngine): SphereCollider, a ball shape.
using System;

namespace UnityEngine {
    /// <summary>A ball of 'radius' around 'center', scaled by the object's largest scale.</summary>
    public sealed class SphereCollider : Collider {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds LocalBox => new Bounds(center, Vector3.one * 2f * radius);

        internal override bool Intersect(Placement place, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) =>
            Ball(place.Point(center), radius * MathF.Max(place.scale.x, MathF.Max(place.scale.y, place.scale.z)), origin, dir, out distance, out normal);

        /// <summary>Where a unit ray from outside enters a ball.</summary>
        internal static bool Ball(Vector3 c, float r, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) {
            var m = origin - c;
            float b = Vector3.Dot(m, dir), k = m.sqrMagnitude - r * r, disc = b * b - k;
            distance = -b - MathF.Sqrt(MathF.Max(disc, 0f));
            normal = (origin + dir * distance - c).normalized;
            return k > 0f && b < 0f && disc >= 0f;
        }
    }
}
