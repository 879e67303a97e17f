using UnityEngine;
using UnityEngine.InputSystem;

namespace WWFlyers {
    /// <summary>
    /// The pilot's view: a chase camera behind the local plane, or the cockpit (Z / C toggles,
    /// through PlaneController). The wheel zooms the chase distance. While the plane is down
    /// the camera watches where it fell.
    /// </summary>
    public class PlaneCam : MonoBehaviour {
        public float distance = 24f, minDistance = 9f, maxDistance = 80f;
        public bool cockpit;
        GameObject followed;
        Vector3 lastPos;

        void OnEnable() {
            // Mouse aim steers only with the cursor locked.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        void LateUpdate() {
            var mm = MatchManager.I;
            var plane = mm != null ? mm.PlayerPlane : null;
            var mouse = Mouse.current;
            if (mouse != null && !GameUI.UiBlocking) {
                float scroll = mouse.scroll.ReadValue().y;
                if (Mathf.Abs(scroll) > 0.01f) distance = Mathf.Clamp(distance * (1f - Mathf.Sign(scroll) * 0.12f), minDistance, maxDistance);
            }
            float k = 1f - Mathf.Exp(-8f * Time.deltaTime);
            if (plane == null) {
                var look = lastPos - transform.position;
                if (look.sqrMagnitude > 0.01f) transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look), k);
                return;
            }
            var t = plane.transform;
            lastPos = t.position;
            if (cockpit) { transform.SetPositionAndRotation(t.TransformPoint(new Vector3(0f, 1.1f, -0.8f)), t.rotation); return; }
            var want = t.position - t.forward * distance + Vector3.up * distance * 0.25f;
            // A new plane (spawn or respawn) is joined at once instead of swept to.
            transform.position = plane == followed ? Vector3.Lerp(transform.position, want, k) : want;
            followed = plane;
            transform.rotation = Quaternion.LookRotation(t.position + t.forward * 20f - transform.position, t.up);
        }
    }
}
