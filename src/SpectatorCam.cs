using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace WWFlyers
{
    /// Free spectator camera: orbits and pans a focus point over the terrain, or
    /// follows a plane. F / A locks on and cycles planes, B detaches.
    public class SpectatorCam : MonoBehaviour
    {
        public float rotateSpeed = 0.25f;
        public float zoomSpeed = 0.12f;      // fraction of distance per scroll notch
        public float flySpeed = 140f;        // free-cam pan, metres/sec
        public float minDist = 1.5f;
        public float maxDist = 1400f;

        float yaw = 20f, pitch = 28f, dist = 260f;
        Vector3 focus = new(0, 60, 0);
        readonly List<Damageable> planes = new();
        int cycle;

        /// Null when free-flying; the plane while locked on.
        public Damageable Following { get; private set; }

        void OnEnable()
        {
            Following = null;
            // A plane followed when the camera was turned off is not a lost plane to replace.
            hadFollow = false;
            focus = new(0, 60, 0);
            // The camera keeps its current heading, so enabling it does not snap the view around.
            yaw = transform.eulerAngles.y; pitch = 28; dist = 320;
            // Free the cursor.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        public void Refresh()
        {
            planes.Clear();
            foreach (var d in Damageable.All)
                if (d != null && d.kind == TargetKind.Plane && !d.Dead) planes.Add(d);
            // Sorting by netId gives the same cycle order each time the list is rebuilt.
            planes.Sort((a, b) => a.netId.CompareTo(b.netId));
        }

        public void Follow(Damageable d)
        {
            Following = d;
            // Locking on clamps the distance to 6..90 so the followed plane fills the view.
            if (d != null) dist = Mathf.Clamp(dist, 6f, 90f);
        }

        /// Cutting free from a plane keeps the camera in the air:
        /// it takes on a free-flying focus at the plane.
        public void Unfollow()
        {
            // Clearing this stops LateUpdate treating a deliberate detach as a lost plane.
            hadFollow = false;
            if (Following != null)
            {
                focus = Following.transform.position;
                Following = null;
                dist = Mathf.Max(dist, 80f);
            }
        }

        public void Cycle(int step)
        {
            Refresh();
            if (planes.Count == 0) return;
            int i = Following != null ? planes.IndexOf(Following) : cycle;
            // The double modulo keeps the index in range for negative steps, e.g. i = 0, step -1,
            // count 3 gives 2.
            i = ((i + step) % planes.Count + planes.Count) % planes.Count;
            cycle = i; Follow(planes[i]);
        }

        public static PilotRecord RecordOf(Damageable d)
        {
            if (d == null) return null;
            var o = d.GetComponent<Owner>();
            if (o != null && o.rec != null) return o.rec;
            var mgr = MatchManager.I;
            // A recId of 0 means no id, so the lookup falls through to the name match.
            if (mgr != null && d.recId != 0)
                foreach (var r in mgr.Records) if (r.id == d.recId) return r;
            if (mgr != null && d.displayName.Length > 0)
                foreach (var r in mgr.Records) if (r.name == d.displayName) return r;
            return null;
        }

        /// Lock onto the top-scoring plane; when already following, cycle to the next one.
        public void FollowKey()
        {
            if (Following != null) { Cycle(1); return; }
            Refresh();
            Damageable best = null; int bestScore = int.MinValue;
            foreach (var d in planes)
            {
                var r = RecordOf(d);
                int s = r != null ? r.score : 0;
                // A strict greater-than keeps the first plane in netId order when scores tie;
                // planes with no record count as 0.
                if (s > bestScore) { bestScore = s; best = d; }
            }
            if (best != null) { cycle = planes.IndexOf(best); Follow(best); }
        }

        /// The followed plane was lost: lock onto the next live plane, or hold the
        /// spot where it was last seen if none is left.
        void AdvanceFromLost()
        {
            Refresh();
            if (planes.Count == 0)
            {
                focus = lastPos;
                Following = null;
                // Back off to view the spot.
                dist = Mathf.Max(dist, 80f);
                return;
            }
            // The stored cycle may be past the end of the shrunk list, so it is wrapped back into
            // range.
            int i = ((cycle % planes.Count) + planes.Count) % planes.Count;
            cycle = i;
            Follow(planes[i]);
        }

        void Zoom(float amount)
        {
            // Positive amounts zoom in; e.g. 260 with amount 0.12 becomes 228.8, held within
            // minDist..maxDist.
            dist = Mathf.Clamp(dist * (1f - amount), minDist, maxDist);
            // Zooming in close while free-flying eases the focus down toward the ground.
            if (amount > 0 && Following == null && dist < 90f)
                focus.y = Mathf.Lerp(focus.y, BattleCatalog.TerrainHeight(focus.x, focus.z) + 2f, Mathf.Clamp01(amount * 2f));
        }

        bool hadFollow;
        Vector3 lastPos;
        void LateUpdate()
        {
            // Gamepad too: B cuts the lock, A locks, right stick turns, triggers zoom.
            var kb = Keyboard.current; var mouse = Mouse.current; var gp = Gamepad.current;
            // Runs before this frame's input, so a plane that died or was destroyed is replaced
            // before the camera aims at it.
            if (hadFollow && (Following == null || Following.Dead)) AdvanceFromLost();
            hadFollow = Following != null;
            // The last known position is kept so the camera can hold that spot if no plane is
            // left.
            if (Following != null) lastPos = Following.transform.position;
            // Unscaled time keeps the camera moving while the game is paused or slowed.
            float dt = Time.unscaledDeltaTime;
            // No camera input while UI is blocking.
            bool blocked = GameUI.UiBlocking;

            var rot = Quaternion.Euler(0, yaw, 0);
            var pan = Vector3.zero;
            float boost = 1f;
            if (!blocked && (kb != null || mouse != null || gp != null))
            {
                if (mouse != null)
                {
                    // Dragging over UI would otherwise rotate the view while buttons are being
                    // clicked.
                    if (mouse.leftButton.isPressed && !GameUI.PointerOverUI)
                    {
                        var d = mouse.delta.ReadValue();
                        yaw += d.x * rotateSpeed;
                        pitch = Mathf.Clamp(pitch - d.y * rotateSpeed, 4f, 88f);
                    }
                    float scroll = mouse.scroll.ReadValue().y;
                    if (Mathf.Abs(scroll) > 0.01f) Zoom(Mathf.Sign(scroll) * zoomSpeed);
                }
                if (kb != null)
                {
                    // F locks on or cycles; WASD, Space and Ctrl pan; Shift speeds up.
                    if (kb.fKey.wasPressedThisFrame && !HelpCard.IsOpen) FollowKey();
                    if (kb.leftShiftKey.isPressed) boost = 2.6f;
                    if (kb.wKey.isPressed) pan += Vector3.forward;
                    if (kb.sKey.isPressed) pan += Vector3.back;
                    if (kb.aKey.isPressed) pan += Vector3.left;
                    if (kb.dKey.isPressed) pan += Vector3.right;
                    if (kb.spaceKey.isPressed) pan += Vector3.up;
                    if (kb.leftCtrlKey.isPressed) pan += Vector3.down;
                }
                if (gp != null)
                {
                    var ls = gp.leftStick.ReadValue();
                    var rs = gp.rightStick.ReadValue();
                    pan += new Vector3(ls.x, 0, ls.y);
                    if (gp.rightShoulder.isPressed) pan += Vector3.up;
                    if (gp.leftShoulder.isPressed) pan += Vector3.down;
                    if (gp.leftStickButton.isPressed) boost = 2.6f;
                    yaw += rs.x * 110f * dt;
                    pitch = Mathf.Clamp(pitch - rs.y * 70f * dt, 4f, 88f);
                    float zoomIn = gp.rightTrigger.ReadValue(), zoomOut = gp.leftTrigger.ReadValue();
                    if (zoomIn > 0.05f || zoomOut > 0.05f) Zoom((zoomIn - zoomOut) * 1.6f * dt);
                    if (gp.buttonSouth.wasPressedThisFrame && !HelpCard.IsOpen) FollowKey();
                    if (gp.buttonEast.wasPressedThisFrame && Following != null) Unfollow();
                }
                if (Following == null && pan.sqrMagnitude > 0)
                {
                    // Pan slower when zoomed in close.
                    float spd = flySpeed * boost * Mathf.Max(0.4f, dist / 260f);
                    // Pan is turned by yaw only, so forward stays level whatever the pitch.
                    focus += rot * Vector3.ClampMagnitude(pan, 1f) * spd * dt;
                    focus.y = Mathf.Max(focus.y, BattleCatalog.TerrainHeight(focus.x, focus.z) + 1.2f);
                }
            }

            var target = Following != null ? Following.transform.position : focus;
            var r = Quaternion.Euler(pitch, yaw, 0);
            var desired = target - r * Vector3.forward * dist;
            float floor = BattleCatalog.TerrainHeight(desired.x, desired.z) + 0.9f;
            if (desired.y < floor) desired.y = floor;

            // Following eases toward the target at a rate that does not depend on frame rate; free
            // flight snaps straight to it.
            transform.position = Following != null
                ? Vector3.Lerp(transform.position, desired, 1f - Mathf.Exp(-9f * dt))
                : desired;
            transform.rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
        }
    }
}
