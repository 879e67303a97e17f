// Stand-in for Unity (UnityEngine): Collider, a shape rays can hit.
using UnityStandIn;

namespace UnityEngine {
    /// <summary>A shape on an object that Physics.Raycast tests, in the transform's world placement.</summary>
    public abstract class Collider : Component {
        public bool enabled = true, isTrigger;

        /// <summary>The shape's box in the object's local space.</summary>
        internal abstract Bounds LocalBox { get; }
        /// <summary>World-space box around the shape.</summary>
        public Bounds bounds => LocalBox.ToWorld(transform);

        /// <summary>
        /// Where a unit ray enters the shape within maxDistance; false if it misses or starts inside.
        /// Shapes far from the ray are skipped first by a sphere around the object's position that holds them.
        /// </summary>
        internal bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal) {
            var t = transform;
            var place = new Placement(t.position, t.lossyScale);
            var box = LocalBox;
            var m = place.position - origin;
            float along = Mathf.Clamp(Vector3.Dot(m, dir), 0f, maxDistance);
            float r = Vector3.Scale(box.center, place.scale).magnitude + Vector3.Scale(box.extents, place.scale).magnitude;
            distance = 0f; normal = Vector3.zero;
            if ((m - dir * along).sqrMagnitude > r * r) return false;
            place.rotation = t.rotation;
            return Intersect(place, origin, dir, out distance, out normal);
        }
        internal abstract bool Intersect(Placement place, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal);

        internal override void Attached() => World.Colliders.Add(this);
        internal override void Detached() => World.Colliders.Remove(this);
    }

    /// <summary>An object's world position, rotation and (unsigned) scale, for turning shape points into the world.</summary>
    internal struct Placement {
        internal readonly Vector3 position, scale;
        internal Quaternion rotation;

        internal Placement(Vector3 position, Vector3 scale) {
            this.position = position; rotation = Quaternion.identity;
            this.scale = new Vector3(System.MathF.Abs(scale.x), System.MathF.Abs(scale.y), System.MathF.Abs(scale.z));
        }
        internal Vector3 Point(Vector3 local) => position + rotation * Vector3.Scale(scale, local);
    }
}
