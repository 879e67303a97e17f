// Stand-in for Unity (UnityEngine): BoxCollider, a box shape.
using System;

namespace UnityEngine {
    /// <summary>A box of 'size' around 'center' in the object's local space.</summary>
    public sealed class BoxCollider : Collider {
        public Vector3 center, size = Vector3.one;

        internal override Bounds LocalBox => new Bounds(center, size);

        /// <summary>Slab test in the box's frame, scaled so the ray's parameter stays a world distance.</summary>
        internal override bool Intersect(Placement place, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal) {
            var inverse = Quaternion.Inverse(place.rotation);
            Vector3 half = Vector3.Scale(size, place.scale) * 0.5f, o = inverse * (origin - place.Point(center)), d = inverse * dir;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            distance = 0f; normal = Vector3.zero;
            if (!Slab(o.x, d.x, half.x, ref near, ref far, out bool nx) || !Slab(o.y, d.y, half.y, ref near, ref far, out bool ny)
                || !Slab(o.z, d.z, half.z, ref near, ref far, out bool nz) || near > far || near < 0f) return false;
            var face = nz ? new Vector3(0, 0, -MathF.Sign(d.z)) : ny ? new Vector3(0, -MathF.Sign(d.y), 0) : new Vector3(-MathF.Sign(d.x), 0, 0);
            distance = near;
            normal = place.rotation * face;
            return true;
        }

        /// <summary>Narrows [near, far] to where the ray is between the two faces of one axis; entered tells if this axis set near.</summary>
        static bool Slab(float o, float d, float half, ref float near, ref float far, out bool entered) {
            entered = false;
            if (MathF.Abs(d) < 1e-12f) return MathF.Abs(o) <= half;
            float t1 = (-half - o) / d, t2 = (half - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > near) { near = t1; entered = true; }
            far = MathF.Min(far, t2);
            return true;
        }
    }
}
