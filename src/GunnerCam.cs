using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Linq;
using InputDevice = UnityEngine.InputSystem.InputDevice;

namespace WWFlyers
{
    /// <summary>The gunner's camera. Idle: sits behind the gun, looks along its barrel and draws the
    /// predicted shell arc. After firing: shell cam follows the shell behind and above it, holds on
    /// the impact point, then returns to idle; [RMB] / [C] / pad back ends it early. [X] / [Z] and
    /// scroll zoom the sight. [V] / pad Y = binoculars: look around, scroll / W,S zoom, Q/E trim,
    /// [R] reset trim, click fires at the ranged point - drawn over this same camera.</summary>
    public class GunnerCam : MonoBehaviour
    {
        private const float ImpactHold = 3f;   // hold the impact this long
        private Transform shell;
        private Vector3 lastShellPos;
        private Vector3 shellDir = Vector3.forward;
        private Vector3 lastGunPos;
        private bool following;
        private bool impacted;
        private float holdUntil;
        private LineRenderer arc;
        private readonly Vector3[] pts = new Vector3[160];
        private Vector3 landing;
        private bool haveLanding;

        // ---- binoculars: this camera looks out from above the gun with its own yaw, pitch and zoom,
        // masked by a black frame.
        private GUIStyle big;
        private GUIStyle small;
        private GUIStyle mid;
        private const float BaseFov = 60f, MinFov = 4f, MaxFov = 30f;
        private bool scouting;
        private float sYaw, sPitch, sFov = 20f;
        private float scoutRange = -1f;
        private float scoutBearing;
        private Camera ownCam;
        private Texture2D black;
        private float flash;
        private float normalFov = 60f;
        private float aimFov = 60f;       // [X] zoom in, [Z] back out
        private float trim;               // Q/E, [R] reset
        private bool fovInit;

        // What the range finder or the unit pick last rested on, and the mark being tracked
        // for lead: its last position, smoothed velocity and when it was last seen.
        private Damageable scoutHitD;
        private Damageable trackD;
        private Vector3 trackLast, trackVel;
        private float trackLostAt;

        private void OnEnable() => PlayerGun.Fired += OnFired;

        private void OnDisable()
        {
            PlayerGun.Fired -= OnFired;
            following = false;
            PlayerGun.AimZoom = 1f;
            SetScouting(false);
            if (arc != null) arc.enabled = false;
        }

        private void OnFired(GameObject s)
        {
            shell = s.transform;
            lastShellPos = s.transform.position;
            shellDir = s.transform.forward;
            following = true;
            impacted = false;
            SetScouting(false);
        }

        // ---- binoculars: own look direction (yaw around the world, pitch up/down), so you can
        // glance off the gun without yet firing.
        private void SetScouting(bool on, PlayerGun gun = null)
        {
            if (on == scouting) return;
            // The static PlayerGun.Scouting flag is set together with the local flag so the gun
            // knows when the binoculars own the input.
            scouting = PlayerGun.Scouting = on;
            if (ownCam == null) ownCam = GetComponent<Camera>();
            if (on)
            {
                if (ownCam != null && !fovInit) { normalFov = ownCam.fieldOfView; fovInit = true; aimFov = normalFov; }
                // The binoculars open looking along the gun's yaw, level, at 20° (3x). Range and
                // trim are cleared each time.
                sYaw = gun != null ? gun.Yaw : transform.eulerAngles.y;
                sPitch = 0;
                sFov = 20f;
                scoutRange = -1;
                trim = 0;
                if (arc != null) arc.enabled = false;
            }
            else if (ownCam != null) ownCam.fieldOfView = normalFov;
        }

        // Range finder looking out: where that ray comes to rest, or -1 if nothing within 3 km.
        private float RangeTo(Vector3 origin, Vector3 dir, out Vector3 hit)
        {
            float d = 3000f;
            scoutHitD = null;
            if (Physics.Raycast(origin, dir, out RaycastHit rh, 3000f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                d = rh.distance;
                scoutHitD = rh.collider.GetComponentInParent<Damageable>();
            }
            for (float dd = 5f; dd < d; dd += 5f)
            {
                Vector3 p = origin + dir * dd;
                // Terrain is sampled every 5 m along the ray because the height function may not
                // match any collider. The first sample at or below the ground shortens the range
                // to that step and clears any unit the ray found beyond it.
                if (p.y <= BattleCatalog.TerrainHeight(p.x, p.z)) { d = dd; scoutHitD = null; break; }
            }
            hit = origin + dir * d;
            // A range of exactly 3000 m counts as no hit, so callers test for a value above zero
            // rather than for -1.
            return d < 3000f ? d : -1f;
        }

        // The live enemy unit nearest an aim line, not just whatever the ray happens to hit:
        // at long range a soldier or a gun is too small to fill the crosshair. The distance off
        // the line relative to the sight's spread there picks the favourite, so a zoomed-out
        // sight doesn't demand an exact lineup.
        private Damageable PickUnit(Vector3 origin, Vector3 dir, float fov, PlayerGun gun)
        {
            var gunUnit = gun.GetComponent<Damageable>();
            Team our = gunUnit != null ? gunUnit.team : Team.Neutral;
            // The spread is the tangent of 5% of the field of view, held between 0.12° and 1°. At
            // 20° FOV that is 1°, about 17.5 m of spread per km along the line.
            float spread = Mathf.Tan(Mathf.Clamp(fov * 0.05f, 0.12f, 1f) * Mathf.Deg2Rad);

            Damageable bestD = null;
            // Starting the best score at 1 means a unit is only picked when its offset is under
            // one spread width plus 2.5 m. Otherwise null is returned and the raycast result
            // stands.
            float best = 1f;
            foreach (var d in Damageable.All)
            {
                if (d == null || d.Dead || d.team == our || d.team == Team.Neutral) continue;
                if (d.kind != TargetKind.Soldier && d.kind != TargetKind.Tank && d.kind != TargetKind.Gun
                 && d.kind != TargetKind.Plane) continue;
                // Ground units are measured at 1.6 m above their origin so the line aims at the
                // body, not the feet. A plane is measured at its origin.
                var to = d.transform.position + (d.kind == TargetKind.Plane ? Vector3.zero : Vector3.up * 1.6f) - origin;
                float along = Vector3.Dot(to, dir);
                // Units nearer than 20 m are skipped so the player's own surroundings are never
                // picked. The 3200 m cap sits a little past the 3000 m range finder.
                if (along < 20f || along > 3200f) continue;
                // The 2.5 m floor keeps near targets pickable when along × spread is tiny. For
                // example, at 500 m and 1° spread, a unit 5 m off the line scores 5 / (8.7 + 2.5)
                // ≈ 0.45.
                float off = (to - dir * along).magnitude / (along * spread + 2.5f);
                if (off < best) { best = off; bestD = d; }
            }
            return bestD;
        }

        // Advance the tracked mark this frame. A plane takes its velocity from its controller;
        // other units get it from how far they moved since the last frame, smoothed. A mark that
        // is no longer under the sight is dropped once it's dead or unseen for 0.6 s.
        private void Track(float dt)
        {
            // A plane with a controller: read its velocity directly.
            var d = scoutHitD;
            // A plane's controller velocity replaces the finite difference, which would be noisy
            // at plane speeds. Its y is kept because planes change altitude.
            if (d != null && !d.Dead && d.kind == TargetKind.Plane)
            {
                var pc = d.GetComponent<PlaneController>();
                if (pc != null)
                {
                    trackD = d;
                    trackVel = pc.Velocity;
                    trackLast = d.transform.position;
                    trackLostAt = Time.unscaledTime;
                    return;
                }
            }
            if (d != null && !d.Dead && (d.kind == TargetKind.Soldier || d.kind == TargetKind.Tank || d.kind == TargetKind.Gun || d.kind == TargetKind.Plane))
            {
                // Velocity is only differenced when the same unit was tracked last frame. A new
                // mark starts at zero, so the jump from the previous mark's position never becomes
                // speed.
                if (d == trackD && dt > 0f)
                {
                    var nv = (d.transform.position - trackLast) / dt;
                    // Ground units keep only horizontal velocity, so bobbing over terrain does not
                    // tilt the lead.
                    if (d.kind != TargetKind.Plane) nv.y = 0f;
                    // a body that teleports never counts as speed
                    if (nv.magnitude > (d.kind == TargetKind.Plane ? 140f : 20f)) nv = Vector3.zero;
                    // Frame-rate independent smoothing: at 60 fps, 1 − e^(−8/60) ≈ 0.125 of the
                    // new sample is blended in each frame.
                    trackVel = Vector3.Lerp(trackVel, nv, 1f - Mathf.Exp(-8f * dt));
                }
                else { trackD = d; trackVel = Vector3.zero; }
                trackLast = d.transform.position;
                trackLostAt = Time.unscaledTime;
                return;
            }
            // missed this frame: drop the mark once it's dead or unseen for 0.6 s
            if (trackD != null && (trackD.Dead || Time.unscaledTime - trackLostAt > 0.6f)) { trackD = null; trackVel = Vector3.zero; }
        }

        private void LateUpdate()
        {
            var gun = PlayerGun.Local;
            float dt = Time.unscaledDeltaTime;
            if (gun != null) lastGunPos = gun.transform.position;
            var key = Keyboard.current;
            var mouse = Mouse.current;

            bool back = !GameUI.UiBlocking && ((mouse != null && mouse.rightButton.wasPressedThisFrame) || (key != null && key.cKey.wasPressedThisFrame) || PadInput.BackPressed());
            if (back) following = false;
            bool binoKey = !GameUI.UiBlocking && ((key != null && key.vKey.wasPressedThisFrame) || PadInput.BinocularsPressed());  // [V] / [Y]
            // The shell cam always wins over the binoculars, and losing the gun closes them. Back
            // only closes the binoculars when no shell is being followed, since back already ended
            // the follow above.
            if (gun == null || following) SetScouting(false); else if (binoKey) SetScouting(!scouting, gun); else if (back && scouting) SetScouting(false, gun);

            if (scouting && gun != null)
            {
                if (!GameUI.UiBlocking)
                {
                    // Look speed scales with the field of view, so at 4° the view turns a fifth as
                    // fast as at 20° and the target stays steady under the sight.
                    float senseF = sFov / 20f, zoomStep;
                    if (mouse != null && Cursor.lockState == CursorLockMode.Locked)
                    {
                        var d = mouse.delta.ReadValue();
                        sYaw += d.x * 0.04f * senseF;
                        sPitch = Mathf.Clamp(sPitch + d.y * 0.04f * senseF, -25f, 45f);
                    }
                    float fine = key != null && key.leftShiftKey.isPressed ? 0.3f : 1f;
                    if (key != null)
                    {
                        float trimStep = key.leftShiftKey.isPressed ? 5f : 25f;
                        // Trim moves in steps of 25, or 5 with Shift held, and stays within ±400.
                        // The display shows it in metres.
                        if (key.qKey.wasPressedThisFrame) trim = Mathf.Max(-400f, trim - trimStep);
                        if (key.eKey.wasPressedThisFrame) trim = Mathf.Min(400f, trim + trimStep);
                        if (key.rKey.wasPressedThisFrame) trim = 0f;
                        sYaw += (((key.dKey.isPressed || key.rightArrowKey.isPressed) ? 1 : 0)
                               - ((key.aKey.isPressed || key.leftArrowKey.isPressed) ? 1 : 0)) * 14f * senseF * fine * dt;
                        sPitch = Mathf.Clamp(sPitch + ((key.upArrowKey.isPressed ? 1 : 0) - (key.downArrowKey.isPressed ? 1 : 0)) * 10f * senseF * fine * dt, -25, 45);
                    }
                    if (PadInput.Present)        // stick aims; d-pad zooms below
                    {
                        var st = PadInput.Stick();
                        sYaw += st.x * 22f * senseF * dt;
                        sPitch = Mathf.Clamp(sPitch + st.y * 15f * senseF * dt, -25f, 45f);
                    }
                    zoomStep = (mouse != null ? mouse.scroll.ReadValue().y * 0.004f : 0)
                             + (key != null ? ((key.wKey.isPressed ? 1 : 0) - (key.sKey.isPressed ? 1 : 0)) * dt * 0.8f : 0)
                             + (PadInput.Present ? PadInput.Dpad().y * dt * 0.8f : 0);
                    // Zoom is multiplicative, so each scroll notch changes the view by the same
                    // ratio at any zoom. ZOOM shows 60/sFov, so the range is 2x to 15x.
                    sFov = Mathf.Clamp(sFov * (1f - zoomStep), MinFov, MaxFov);
                }
                Vector3 wantP = gun.transform.position + Vector3.up * 6f;
                Quaternion wantR = Quaternion.Euler(-sPitch, sYaw, 0);
                // Exponential easing uses unscaled time, so the camera still moves when the game's
                // time scale is paused or slowed.
                transform.position = Vector3.Lerp(transform.position, wantP, 1f - Mathf.Exp(-14f * dt));
                transform.rotation = Quaternion.Slerp(transform.rotation, wantR, 1f - Mathf.Exp(-9f * dt));
                if (ownCam != null) ownCam.fieldOfView = Mathf.Lerp(ownCam.fieldOfView, sFov, 1f - Mathf.Exp(-12f * dt));
                // Range and hit come from this lens first; a picked unit then overrides both, so a
                // small far target under the sight wins over the terrain or object the ray struck
                // behind it.
                scoutRange = RangeTo(transform.position, transform.forward, out Vector3 hit);
                var pick = PickUnit(transform.position, transform.forward, sFov, gun);
                if (pick != null) { scoutHitD = pick; hit = pick.transform.position; scoutRange = Vector3.Distance(transform.position, hit); }
                scoutBearing = scoutRange > 0 ? Mathf.DeltaAngle(gun.Yaw, transform.eulerAngles.y) : 0;
                Track(dt);
                // Range is measured again from the gun body because the shell leaves the gun, not
                // the lens 6 m above it. At steep pitch the two distances differ most.
                if (scoutRange > 0f) scoutRange = Vector3.Distance(gun.transform.position, hit);   // the shell flies from the gun, not this lens
                bool firePressed = !GameUI.UiBlocking && ((mouse != null && mouse.leftButton.wasPressedThisFrame && Cursor.lockState == CursorLockMode.Locked)
                                   || (key != null && key.spaceKey.wasPressedThisFrame) || PadInput.FirePressed());
                if (firePressed && scoutRange > 0f)
                {
                    // With a live lock, the gun aims at the locked unit's own position with its
                    // smoothed velocity for lead, not at the ranged point. The last flag marks the
                    // target as a plane.
                    bool locked = trackD != null && !trackD.Dead;
                    if (!gun.AimAndFire(locked ? trackD.transform.position : hit, trim, locked ? trackVel : Vector3.zero,
                                        locked && trackD.kind == TargetKind.Plane))
                        flash = Time.unscaledTime + 1.5f;
                }
                // Returning here skips the sight zoom, shell follow and arc, so PlayerGun.AimZoom
                // keeps whatever it last held while the binoculars are up.
                return;
            }
            if (ownCam == null) ownCam = GetComponent<Camera>();
            // The first field of view seen becomes the normal one. SetScouting has the same guard,
            // so whichever runs first captures it before any zoom changes it.
            if (ownCam != null && !fovInit) { normalFov = ownCam.fieldOfView; aimFov = normalFov; fovInit = true; }
            // [X] in = sight zoom (while following the barrel); [Z] back out. Eased; restored to
            // the normal field of view otherwise (PlayerGun.AimZoom carries the zoom ratio to the gun).
            bool zooming = gun != null && !following;
            if (zooming && !GameUI.UiBlocking)
            {
                float step = (mouse != null ? mouse.scroll.ReadValue().y * 0.004f : 0)
                           + (key != null ? ((key.xKey.isPressed ? 1 : 0) - (key.zKey.isPressed ? 1 : 0)) * dt * 1.2f : 0);
                // The sight can only zoom in from normal, down to 5°. The dead band avoids writing
                // back when there is no input.
                if (Mathf.Abs(step) > 0.0001f) aimFov = Mathf.Clamp(aimFov * (1f - step), 5f, normalFov);
            }
            // AimZoom passes the ratio, for example 30/60 = 0.5, so the gun can slow its aim to
            // match.
            PlayerGun.AimZoom = zooming ? aimFov / normalFov : 1f;
            if (ownCam != null) ownCam.fieldOfView = Mathf.Lerp(ownCam.fieldOfView, zooming ? aimFov : normalFov, 1f - Mathf.Exp(-12f * dt));

            if (following)
            {
                if (shell != null)
                {
                    // Shell alive: straight-line frame-filling follow behind-and-above its
                    // heading, looking ahead of it.
                    var d = shell.position - lastShellPos;
                    // Tiny or zero moves are ignored so a stalled or same-frame shell keeps its
                    // last heading instead of normalising near-zero vectors.
                    if (d.sqrMagnitude > 0.0001f)
                        shellDir = Vector3.Slerp(shellDir, d.normalized, 1f - Mathf.Exp(-6f * dt));
                    lastShellPos = shell.position;
                    Vector3 wantP = lastShellPos - shellDir * 16f + Vector3.up * 5f;
                    transform.position = Vector3.Lerp(transform.position, wantP, 1f - Mathf.Exp(-10f * dt));
                    AimAt(lastShellPos + shellDir * 10f, 12f, dt);
                }
                else
                {
                    // Shell gone: hold briefly on the impact point, pulling back a little, then
                    // drop back to normal follow.
                    if (!impacted) { impacted = true; holdUntil = Time.unscaledTime + ImpactHold; }
                    var d = transform.position - lastShellPos;
                    d.y = 0;
                    // When the camera is almost straight above the impact, the horizontal offset
                    // is too small to normalise, so it backs off opposite the shell's heading.
                    if (d.sqrMagnitude < 1f) d = -shellDir;
                    Vector3 wantP = lastShellPos + d.normalized * 55f + Vector3.up * 28f;
                    transform.position = Vector3.Lerp(transform.position, wantP, 1f - Mathf.Exp(-1.5f * dt));
                    AimAt(lastShellPos + Vector3.up * 3f, 8f, dt);
                    if (Time.unscaledTime >= holdUntil) following = false;
                }
                if (arc != null) arc.enabled = false;
                haveLanding = false;
                return;
            }
            if (gun == null)
            {
                // Gun down: sit over the sandbox and look at where it last was.
                Vector3 wantP = lastGunPos + Vector3.up * 40f + Vector3.back * 10f * (MatchManager.I != null && MatchManager.I.PlayerTeam == Team.Allies ? 1f : -1f);
                transform.position = Vector3.Lerp(transform.position, wantP, 1f - Mathf.Exp(-0.8f * dt));
                AimAt(lastGunPos, 4f, dt);
                if (arc != null) arc.enabled = false;
                haveLanding = false;
                return;
            }
            // Idle: behind the gun, looking along its barrel.
            Vector3 fwd = Quaternion.Euler(0, gun.Yaw, 0) * Vector3.forward;
            // The camera rises 0.06 m per degree of elevation, so at 45° it sits about 9.7 m up
            // and the raised barrel stays framed.
            Vector3 idleP = gun.transform.position + Vector3.up * (7f + gun.Pitch * 0.06f) - fwd * 17f;
            transform.position = Vector3.Lerp(transform.position, idleP, 1f - Mathf.Exp(-12f * dt));
            AimAt(gun.Muzzle + gun.Dir * 90f, 14f, dt);
            DrawArc(gun);
        }

        private void AimAt(Vector3 point, float rate, float dt)
        {
            var d = point - transform.position;
            // This skips a look rotation toward a point on top of the camera, where the direction
            // is undefined.
            if (d.sqrMagnitude < 0.01f) return;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(d, Vector3.up), 1f - Mathf.Exp(-rate * dt));
        }

        private void DrawArc(PlayerGun gun)
        {
            if (arc == null)
            {
                var o = new GameObject("AimArc");
                arc = o.AddComponent<LineRenderer>();
                var sh = Shader.Find("Sprites/Default");
                if (sh != null) arc.material = new Material(sh);
                arc.startWidth = arc.endWidth = 0.7f;
                arc.numCapVertices = 2;
                arc.startColor = new Color(1f, 0.85f, 0.3f, 0.9f);
                arc.endColor = new Color(1f, 0.85f, 0.3f, 0.2f);
                arc.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // PredictArc fills the shared 160-slot buffer and returns how many points are used.
            // Only those are copied into the line.
            int n = gun.PredictArc(pts, out landing);
            haveLanding = true;
            arc.enabled = true;
            arc.positionCount = n;
            for (int i = 0; i < n; i++) arc.SetPosition(i, pts[i]);
        }

        // Binocular overlay: the view masked black outside two overlapping circles, a dark
        // reticle with ticks at the centre, and a box with the range, zoom, bearing, trim and lock.
        private void DrawBinoculars(float w, float h, PlayerGun gun)
        {
            if (black == null) { black = new Texture2D(1, 1); black.SetPixel(0, 0, Color.black); black.Apply(); }
            float radius = h * 0.46f;
            float gap = Mathf.Min(radius * 0.9f, w * 0.22f);
            Color col = GUI.color;
            GUI.color = new Color(0, 0, 0, 1f);
            for (float y = 0; y < h; y += 6f)
            {
                // The mask is drawn in 6-px strips, each tested at its centre row. Where a strip
                // crosses the circles, only the parts outside the left and right circles (centres
                // ±gap from the middle) are blacked out.
                float d = Mathf.Abs(y + 3f - h * 0.5f);
                float c = d < radius ? Mathf.Sqrt(radius * radius - d * d) : -1f;
                if (c < 0) { GUI.DrawTexture(new Rect(0, y, w, 6f), black); continue; }
                float L = w * 0.5f - gap - c, R = w * 0.5f - gap + c;
                float L2 = w * 0.5f + gap - c, R2 = w * 0.5f + gap + c;
                // When the circles do not overlap on this row, the gap between them is also
                // blacked out. Otherwise only the outer edges are.
                if (R < L2) { GUI.DrawTexture(new Rect(0, y, Mathf.Max(L, 0), 6f), black); GUI.DrawTexture(new Rect(R, y, L2 - R, 6f), black); GUI.DrawTexture(new Rect(R2, y, w - R2, 6f), black); }
                else { GUI.DrawTexture(new Rect(0, y, Mathf.Max(L, 0), 6f), black); GUI.DrawTexture(new Rect(R2, y, w - R2, 6f), black); }
            }
            GUI.color = new Color(0.05f, 0.05f, 0.05f, 0.9f);
            float cx = w * 0.5f, cy = h * 0.5f;
            GUI.DrawTexture(new Rect(cx - radius * 0.9f, cy - 1, radius * 1.8f, 2), black);
            GUI.DrawTexture(new Rect(cx - 1, cy - radius * 0.9f, 2, radius * 1.8f), black);
            for (int i = -8; i <= 8; i++)
            {
                if (i == 0) continue;
                // There are ticks every tenth of the radius, with long ticks at every fourth.
                float len = (i % 4 == 0) ? 14f : 7f, off = i * radius * 0.1f;
                GUI.DrawTexture(new Rect(cx + off - 1, cy - len, 2, len * 2), black);
                GUI.DrawTexture(new Rect(cx - len, cy + off - 1, len * 2, 2), black);
            }
            GUI.color = col;
            string rangeS = scoutRange > 0f ? Mathf.RoundToInt(scoutRange) + " m" : "---";
            string bearS = scoutRange > 0f ? "   BEARING " + scoutBearing.ToString("+0;-0;0") + "° from barrel" : "";
            GUI.color = new Color(0, 0, 0, 0.7f);
            GUI.DrawTexture(new Rect(cx - 330, h - 128, 660, 82), black);
            GUI.color = col;
            big.richText = false;
            GUI.Label(new Rect(cx - 330, h - 126, 660, 46), "RANGE  " + rangeS, big);
            GUI.Label(new Rect(cx - 330, h - 82, 660, 32), "ZOOM " + (BaseFov / sFov).ToString("0.0") + "x" + bearS + "     elevation " + gun.Pitch.ToString("0") + "°" + (trim != 0 ? "     TRIM " + trim.ToString("+0;-0") + " m" : "") + (trackD != null ? "     LOCKED " + trackD.kind.ToString().ToUpper() : "") + (trackD != null && trackVel.magnitude > 1f ? "     LEAD " + trackVel.magnitude.ToString("0") + " m/s" : ""), mid);
            if (Time.unscaledTime < flash) GUI.Label(new Rect(0, h * 0.2f, w, 40), "RELOADING - barrel laid on target", mid);
            GUI.Label(new Rect(0, 14, w, 34), "BINOCULARS   -   mouse look   -   scroll / W,S zoom   -   [CLICK] fire at the range   -   [Q / E] trim shot, [R] reset   -   [V / RMB] back", mid);
        }

        private void OnGUI()
        {
            var m = MatchManager.I;
            var gun = PlayerGun.Local;
            if (m == null || (m.State != MatchState.Playing && m.State != MatchState.Ended)) return;
            if (big == null) { big = new GUIStyle(GUI.skin.label) { fontSize = 34, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter }; small = new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold }; mid = new GUIStyle(small) { fontSize = 22, alignment = TextAnchor.MiddleCenter }; big.normal.textColor = small.normal.textColor = mid.normal.textColor = new Color(0.96f, 0.92f, 0.78f); }
            // All GUI is laid out for a 1080-px-high screen and scaled, so w is the scaled width.
            // Screen positions from WorldToScreenPoint must be divided by s to match.
            float s = Screen.height / 1080f;
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1));
            float w = Screen.width / s, h = Screen.height / s;

            if (gun == null)
            {
                string msg = "CANNON DESTROYED";
                if (m.RespawnIn > 0) msg += "\n<size=22>Respawning in " + Mathf.CeilToInt(m.RespawnIn) + "</size>";
                big.richText = true;
                GUI.Label(new Rect(0, h * 0.3f, w, 120), msg, big);
                return;
            }
            if (following) { GUI.Label(new Rect(0, h - 80, w, 40), "SHELL CAM   -   [RMB / C / B] back to cannon", mid); return; }
            if (scouting) { DrawBinoculars(w, h, gun); return; }
            var cam = Camera.main;
            if (haveLanding && cam != null)
            {
                var p = cam.WorldToScreenPoint(landing);
                // A landing point behind the camera (z ≤ 0) would project mirrored onto the
                // screen, so it is not labelled.
                if (p.z > 0) GUI.Label(new Rect(p.x / s - 60, (Screen.height - p.y) / s - 14, 120, 28), "[ + ]  " + Mathf.RoundToInt(Vector3.Distance(gun.transform.position, landing)) + " m", small);
            }
            string reload = gun.Loaded ? "LOADED" : "RELOADING " + Mathf.CeilToInt((1f - gun.ReloadFraction) * gun.reloadTime) + "s";
            var box = new Rect(30, h - 170, 440, 140);
            GUI.Box(box, GUIContent.none);
            GUI.Label(new Rect(box.x + 14, box.y + 8, 420, 28), "TRAVERSE  " + gun.Traverse.ToString("+0.0;-0.0;0.0") + "°     ELEVATION  " + gun.Pitch.ToString("0.0") + "°", small);
            GUI.Label(new Rect(box.x + 14, box.y + 36, 420, 28), "RANGE  " + (haveLanding ? Mathf.RoundToInt(Vector3.Distance(gun.transform.position, landing)) + " m" : "-") + "     " + reload, small);
            GUI.Label(new Rect(box.x + 14, box.y + 64, 420, 74), "Aim: mouse / WASD / arrows / stick (Shift = fine)\nFire: click / Space / RT\nZoom: scroll / Z X     Binoculars: V / Y", small);
        }
    }
}
