// Stand-in for Unity (UnityEngine): Transform, position, rotation and scale in the hierarchy.
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>Position, rotation and scale relative to the parent, and the list of children.</summary>
    public class Transform : Component {
        internal Vector3 localPositionValue;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Quaternion localRotation { get => localRotationValue; set => localRotationValue = value; }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }

        public Vector3 position {
            get => parentTransform is null ? localPositionValue : parentTransform.TransformPoint(localPositionValue);
            set => localPositionValue = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => parentTransform is null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotationValue = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>World scale, ignoring the skew a rotated, unevenly scaled parent would add.</summary>
        public Vector3 lossyScale => parentTransform is null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public Vector3 TransformPoint(Vector3 p) {
            var v = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, p);
            return parentTransform is null ? v : parentTransform.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p) {
            if (parentTransform is not null) p = parentTransform.InverseTransformPoint(p);
            return Vector3.Scale(Inverse(localScaleValue), Quaternion.Inverse(localRotationValue) * (p - localPositionValue));
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        static Vector3 Inverse(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotationValue *= q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>Moves this to the end of its parent's children (drawn last, on top).</summary>
        public void SetAsLastSibling() {
            // A root object returns here unchanged, whereas Unity also moves a root object to the
            // end of its scene's root objects.
            if (parentTransform is null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        /// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string path) {
            var t = this;
            foreach (var part in path.Split('/')) {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t is null) return null;
            }
            return t;
        }

        /// <summary>With worldPositionStays the world position, rotation and scale are kept; else the local ones.</summary>
        public void SetParent(Transform p, bool worldPositionStays) {
            if (p is not null && p.destroyed) p = null;
            if (ReferenceEquals(p, parentTransform)) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                localScaleValue = p is null ? scale : Vector3.Scale(scale, Inverse(p.lossyScale));
            }
            bool now = gameObject.activeInHierarchy;
            if (was != now) { if (now) UnityStandIn.World.Activate(gameObject); else UnityStandIn.World.Deactivate(gameObject); }
        }
    }
}
