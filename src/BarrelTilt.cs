using UnityEngine;

namespace WWFlyers {
    public class BarrelTilt : MonoBehaviour {
        // Signed degrees above the horizon.
        public float pitch = 40f;
        public bool smooth;

        Transform arm;
        Vector3 axis;
        Quaternion baseLocal;
        float rest;
        float cur;

        void Awake() {
            foreach (var t in GetComponentsInChildren<Transform>()) {
                if (t.name == "Cannon Arm") { arm = t; break; }
            }
            // Without a Cannon Arm that has a child the component stays inert; LateUpdate checks
            // arm for null.
            if (arm == null || arm.childCount == 0) { arm = null; return; }

            // Tip above the pivot -> the direction lift must turn it in -> the
            // axis that turn rotates about.
            var tip = arm.TransformDirection(arm.GetChild(0).localPosition.x < 0f
                ? Vector3.left : Vector3.right);
            // Axis is in the parent's space, matching localRotation, so it survives the unit
            // turning.
            axis = Vector3.Cross(Vector3.up, arm.parent.InverseTransformDirection(tip)).normalized;
            baseLocal = arm.localRotation;

            // Measure where lift 0 actually puts the thing instead of assuming
            // it is level, so the scale's 0 is the model's own horizon and not a
            // guess. Signed against the tip's forward like everything else.
            var at = (arm.GetChild(0).position - arm.position).normalized;
            // Sign follows the tip's side, so a barrel resting below the horizon gives a negative
            // rest.
            rest = Mathf.Asin(Mathf.Clamp(at.y, -1f, 1f)) * Mathf.Rad2Deg
                * (Vector3.Dot(at, tip) >= 0f ? 1f : -1f);
            cur = pitch;
            Apply();
        }

        void LateUpdate() {
            if (arm == null) return;
            // Frame-rate independent easing; at 60 fps each frame closes about 15% of the gap.
            cur = smooth ? Mathf.Lerp(cur, pitch, 1f - Mathf.Exp(-10f * Time.deltaTime)) : pitch;
            Apply();
        }

        void Apply() {
            // Rotating by the difference from rest makes pitch 0 match the model's rest angle,
            // whatever the model.
            arm.localRotation = Quaternion.AngleAxis(-(cur - rest), axis) * baseLocal;
        }
    }
}
