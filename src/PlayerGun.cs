/*
 * Aims and fires a unit's gun in one of three modes, and simulates shell flight for AI aiming and
 * the trajectory preview. Init must run first: it stores the base yaw that all traverse clamping
 * is measured from, adds a BarrelTilt outside Client mode, and claims the static Local slot
 * outside Remote mode. Local and Client instances turn keyboard, mouse and pad input into target
 * angles each frame, then smooth the live angles toward them. Remote instances take angles only
 * through ApplyRemote and fire through TryFireRemote. AimAndFire searches for a pitch with
 * fixed-step simulations that start from the same muzzle point and speed that LaunchShell uses.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using WWFlyers.Net;

namespace WWFlyers {
    public class PlayerGun : MonoBehaviour {
        public enum Mode { Local, Remote, Client }
        public float muzzleSpeed = 130f, reloadTime = 4f;
        public float minPitch = 5f, maxPitch = 80f, maxTraverse = 85f;
        public float mouseSens = 0.06f, keyYawRate = 30f, keyPitchRate = 20f, padYawRate = 45f, padPitchRate = 30f;
        public static bool Scouting;
        public static float AimZoom = 1f;

        public float Yaw { get; private set; }
        public float Pitch { get; private set; } = 40f;
        /// <summary>
        /// Signed offset from the starting heading, in -180..180. For example, baseYaw 350 and Yaw
        /// 20 give 30.
        /// </summary>
        public float Traverse => Mathf.DeltaAngle(baseYaw, Yaw);
        /// <summary>
        /// Rises from 0 just after a shot to 1 when loaded. For example, with reloadTime 4 and 1
        /// second left it is 0.75, and it stays clamped at 1 after that.
        /// </summary>
        public float ReloadFraction => Mathf.Clamp01(1f - (nextFire - Time.time) / reloadTime);
        public bool Loaded => Time.time >= nextFire;
        /// <summary>
        /// Pitch is negated because a positive Euler x rotation tips forward downward in Unity.
        /// Pitch 40 therefore aims 40 degrees above the horizon.
        /// </summary>
        public Vector3 Dir => Quaternion.Euler(-Pitch, Yaw, 0f) * Vector3.forward;
        /// <summary>
        /// The shell starts 3 units above the pivot and 2 along the aim. HeightAt, RangeAt and
        /// PredictArc begin from this same point.
        /// </summary>
        public Vector3 Muzzle => transform.position + Vector3.up * 3f + Dir * 2f;
        public static PlayerGun Local { get; private set; }

        // Shared by every path that spawns a shell (local, remote, client)
        public static event Action<GameObject> Fired;
        public static void NotifyFired(GameObject shell) => Fired?.Invoke(shell);

        Mode mode;
        Owner owner;
        Damageable dmg;
        BarrelTilt tilt;
        /// <summary>
        /// tYaw and tPitch are the input targets that Yaw and Pitch chase in Update. nextFire is
        /// the time the gun is loaded again.
        /// </summary>
        float baseYaw, nextFire, tYaw, tPitch;

        public void Init(Mode m) {
            mode = m;
            owner = GetComponent<Owner>();
            dmg = GetComponent<Damageable>();
            // The heading at Init becomes the centre of the traverse arc, so the unit must be
            // placed and rotated before Init is called.
            Yaw = tYaw = baseYaw = transform.eulerAngles.y;
            tPitch = Pitch;
            if (m != Mode.Client) {
                tilt = gameObject.AddComponent<BarrelTilt>();
                tilt.smooth = m == Mode.Remote;     // server snapshots arrive discretely
            }
            if (m != Mode.Remote) {
                // Local and Client instances both claim the slot, so the last one initialised
                // wins. OnDisable clears the slot only if it still points here.
                Local = this;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            Apply();
        }

        void OnDisable() { if (Local == this) Local = null; }

        void Apply() {
            // Yaw turns the whole object. Pitch is only passed to the tilt component, so in Client
            // mode no transform here shows the pitch.
            transform.rotation = Quaternion.Euler(0f, Yaw, 0f);
            if (tilt != null)
                tilt.pitch = Pitch;
        }

        public void ApplyRemote(float yaw, float pitch) {
            // Non-finite input is ignored, and the previous angles are kept.
            if (float.IsNaN(yaw) || float.IsNaN(pitch) || float.IsInfinity(yaw) || float.IsInfinity(pitch))
                return;
            // Uses the same arc as local aim. For example, baseYaw 0, maxTraverse 85 and yaw 120
            // give 85.
            Yaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, yaw), -maxTraverse, maxTraverse);
            Pitch = Mathf.Clamp(pitch, minPitch, maxPitch);
            Apply();
        }

        public bool TryFireRemote() {
            // A shot is accepted up to 0.25 seconds before the reload ends. LaunchShell then sets
            // a new reload deadline.
            if (dmg == null || dmg.Dead || Time.time < nextFire - 0.25f) return false;
            LaunchShell();
            return true;
        }

        void Update() {
            if (mode == Mode.Remote) return;
            var mm = MatchManager.I;
            if ((dmg != null && dmg.Dead) || mm == null || mm.State != MatchState.Playing || GameUI.UiBlocking || Scouting) return;
            var kb = Keyboard.current;
            var ms = Mouse.current;
            float dt = Time.deltaTime;
            // Holding left Shift scales every input to 30 percent.
            float precise = kb != null && kb.leftShiftKey.isPressed ? 0.3f : 1f;

            // Keyboard + gamepad rates fold into targets; mouse applies its delta directly
            float dYaw = 0f, dPitch = 0f;
            if (kb != null) {
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) dYaw -= keyYawRate * precise;
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) dYaw += keyYawRate * precise;
                if (kb.wKey.isPressed || kb.upArrowKey.isPressed) dPitch += keyPitchRate * precise;
                if (kb.sKey.isPressed || kb.downArrowKey.isPressed) dPitch -= keyPitchRate * precise;
            }
            if (PadInput.Present) {
                var stick = PadInput.Stick();
                var dpad = PadInput.Dpad();
                dYaw += stick.x * padYawRate * precise;
                dPitch += stick.y * padPitchRate * precise;
                dPitch += dpad.y * keyPitchRate * precise;
                dYaw += dpad.x * keyYawRate * precise;
            }
            // Zoomed aim slows every input by the zoom factor
            float zoom = Mathf.Clamp(AimZoom, 0.1f, 1f);
            // Key and pad rates are in degrees per second, so they are multiplied by dt. Mouse
            // delta is measured per frame, so it is not.
            tYaw += dYaw * dt * zoom;
            tPitch += dPitch * dt * zoom;
            if (ms != null && Cursor.lockState == CursorLockMode.Locked) {
                var d = ms.delta.ReadValue();
                tYaw += d.x * mouseSens * precise * zoom;
                tPitch += d.y * mouseSens * precise * zoom;
            }
            // DeltaAngle handles the wrap at 0/360. For example, baseYaw 10 and tYaw 355 are 15
            // degrees apart, inside the arc.
            tYaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, tYaw), -maxTraverse, maxTraverse);
            tPitch = Mathf.Clamp(tPitch, minPitch, maxPitch);

            // Smoothing that does not depend on frame rate. At 60 fps, dt≈0.0167 gives k≈0.23, so
            // the angles close about a quarter of the gap each frame.
            float k = 1f - Mathf.Exp(-16f * dt);
            // LerpAngle takes the short way round. The result is clamped again so smoothing never
            // leaves the arc.
            Yaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw,
                Mathf.LerpAngle(Yaw, tYaw, k)), -maxTraverse, maxTraverse);
            Pitch = Mathf.Clamp(Mathf.Lerp(Pitch, tPitch, k), minPitch, maxPitch);
            Apply();

            bool fire = (kb != null && kb.spaceKey.wasPressedThisFrame)
                || (ms != null && ms.leftButton.wasPressedThisFrame && Cursor.lockState == CursorLockMode.Locked)
                || PadInput.FirePressed();
            // Only presses made this frame count, so holding the button does not fire again when
            // the reload ends.
            if (fire && Loaded) Fire();
        }

        void Fire() {
            if (mode == Mode.Client) {
                nextFire = Time.time + reloadTime;      // local hint until server confirms
                if (NetSession.I != null)
                    NetSession.I.SendGunFire();
                return;
            }
            // Fired is raised here only for shells this instance spawns. The Client path sends a
            // request instead.
            Fired?.Invoke(LaunchShell());
        }

        GameObject LaunchShell() {
            // Sets the reload deadline for every shell launched here, including shots from
            // TryFireRemote and AimAndFire.
            nextFire = Time.time + reloadTime;
            var p = Muzzle;
            var v = Dir * muzzleSpeed;
            var go = Shell.Launch(BattleCatalog.I.shellPrefab, p, v, owner, 26f, 90f, 0.7f,
                dmg != null ? dmg.netId : (ushort)0);
            FxLibrary.MuzzleBlast(p, v, 1.3f);
            return go;
        }

        /// <summary>AI: iterative aim with the simulated ballistic path. Returns true when it fired.</summary>
        public bool AimAndFire(Vector3 target, float trim = 0f, Vector3 targetVel = default, bool air = false) {
            // Remote guns and dead units never fire through AI.
            if (mode == Mode.Remote || (dmg != null && dmg.Dead)) return false;

            // Ground fire ignores the target's vertical motion; AA solves for the target's height.
            if (!air) targetVel.y = 0f;
            Vector3 aim = target;
            float yaw = Yaw, pitch = Pitch;
            // Four refinement passes. Each pass solves the pitch for the current aim point, then
            // moves that point by the target's velocity times the flight time. For example, a
            // target moving 10 per second with an 8 second flight is led by 80 units, and the next
            // pass solves again for the new spot.
            for (int pass = 0; pass < 4; pass++) {
                Vector3 to = aim - transform.position;
                to.y = 0f;
                float dist = to.magnitude + trim;
                // A target closer than 5 horizontal units, after trim, is treated as unreachable,
                // and the gun does not move.
                if (dist < 5f) return false;
                yaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
                yaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, yaw), -maxTraverse, maxTraverse);
                pitch = air ? SolvePitchAir(dist, aim.y, yaw, out float tof) : SolvePitch(dist, yaw, out tof);
                aim = target + targetVel * tof;
            }
            // Adds scatter of up to ±0.22 degrees in yaw and ±0.12 degrees in pitch before the
            // final clamp.
            yaw += UnityEngine.Random.Range(-0.22f, 0.22f);
            pitch += UnityEngine.Random.Range(-0.12f, 0.12f);
            // Targets are set together with the live angles, so Update's smoothing, which chases
            // tYaw and tPitch, leaves this aim in place.
            Yaw = tYaw = baseYaw + Mathf.Clamp(Mathf.DeltaAngle(baseYaw, yaw), -maxTraverse, maxTraverse);
            Pitch = tPitch = Mathf.Clamp(pitch, minPitch, maxPitch);
            Apply();
            // The aim is applied even while reloading, so the barrel keeps tracking.
            if (!Loaded) return false;
            Fire();
            return true;
        }

        float SolvePitch(float dist, float yaw, out float tof) {
            // Only the low arc, from minPitch to 45 degrees, is searched; there, range is taken to
            // grow with pitch.
            float lo = minPitch, hi = 45f;
            // If 45 degrees still falls short, the bisection is skipped and 45 is returned within
            // the pitch limits.
            if (RangeAt(hi, yaw, out tof) > dist) {
                for (int i = 0; i < 24; i++) {
                    float m = (lo + hi) * 0.5f;
                    // 24 halvings narrow a 40 degree span to about 2.4e-6 degrees.
                    if (RangeAt(m, yaw, out tof) < dist) lo = m; else hi = m;
                }
                hi = (lo + hi) * 0.5f;
            }
            // Simulates again at the chosen pitch so that tof matches the returned angle, not the
            // last probe.
            RangeAt(hi, yaw, out tof);
            return Mathf.Clamp(hi, minPitch, maxPitch);
        }

        /// <summary>Capped solve for AA: picks the LOWEST arc that still reaches the
        /// target's height at its horizontal distance.</summary>
        float SolvePitchAir(float dist, float height, float yaw, out float tof) {
            float g = -Physics.gravity.y;
            // The upper pitch bound is the angle whose tangent is v²/(g·dist). For example, v 130,
            // g 9.81 and dist 1000 give atan(1.72)≈59.9 degrees. Max(dist,1) keeps the divisor
            // from reaching zero.
            float capPitch = Mathf.Min(maxPitch, Mathf.Atan(muzzleSpeed * muzzleSpeed / (g * Mathf.Max(dist, 1f))) * Mathf.Rad2Deg);
            float lo = minPitch, hi = Mathf.Max(capPitch, minPitch + 1f);
            // Returns the lowest pitch if it already reaches the height. Returns the cap if even
            // the cap falls short.
            if (HeightAt(lo, yaw, dist, out tof) >= height) return lo;
            if (HeightAt(hi, yaw, dist, out tof) < height) return hi;
            for (int i = 0; i < 24; i++) {
                float mid = (lo + hi) * 0.5f;
                if (HeightAt(mid, yaw, dist, out tof) < height) lo = mid; else hi = mid;
            }
            hi = (lo + hi) * 0.5f;
            HeightAt(hi, yaw, dist, out tof);
            return hi;
        }

        float HeightAt(float pitch, float yaw, float dist, out float tof) {
            var dir = Quaternion.Euler(-pitch, yaw, 0f) * Vector3.forward;
            var origin = transform.position;
            var pos = origin + Vector3.up * 3f + dir * 2f;
            var vel = dir * muzzleSpeed;
            int n = 0;
            // Uses 20 ms steps, up to 2500 of them (50 s). Horizontal distance is measured from
            // the pivot, not from the muzzle.
            for (; n < 2500; n++) {
                var f = pos - origin;
                f.y = 0f;
                if (f.magnitude >= dist) break;
                vel += Physics.gravity * 0.02f;
                pos += vel * 0.02f;
            }
            // tof counts whole steps, so it comes in multiples of 0.02 s.
            tof = n * 0.02f;
            return pos.y;
        }

        float RangeAt(float pitch, float yaw, out float tof) {
            // Muzzle start, so predicted lead time matches the shell's actual flight
            var dir = Quaternion.Euler(-pitch, yaw, 0f) * Vector3.forward;
            var pos = transform.position + Vector3.up * 3f + dir * 2f;
            var vel = dir * muzzleSpeed;
            int n = 0;
            // Runs up to 6000 steps (120 s) until the shell reaches the terrain. The n > 0 guard
            // ignores ground contact on the first step.
            for (; n < 6000; n++) {
                vel += Physics.gravity * 0.02f;
                pos += vel * 0.02f;
                if (pos.y <= BattleCatalog.TerrainHeight(pos.x, pos.z) && n > 0) break;
            }
            tof = n * 0.02f;
            var f = pos - transform.position;
            f.y = 0f;
            // Returns the horizontal distance from the pivot, the same measure AimAndFire uses for
            // dist.
            return f.magnitude;
        }

        /// <summary>Fill pts with the shell's flight path (0.3s steps, capped at count).
        /// Returns the number of points written; the final one is the landing point.</summary>
        public int PredictArc(Vector3[] pts, out Vector3 landing) {
            var pos = Muzzle;
            var vel = Dir * muzzleSpeed;
            const float dt = 0.3f;   // coarse preview steps
            int n = 0;
            // pts must hold at least one element, because the muzzle point is always written
            // first.
            pts[n++] = pos;
            while (n < pts.Length) {
                vel += Physics.gravity * dt;
                pos += vel * dt;
                float gh = BattleCatalog.TerrainHeight(pos.x, pos.z);
                // Ground contact is ignored until n > 1, then the point is placed on the terrain.
                // If nothing is hit, every slot is filled and the last point in the air is
                // reported as the landing.
                if (pos.y <= gh && n > 1) { pos.y = gh; pts[n++] = pos; break; }
                pts[n++] = pos;
            }
            landing = pts[n - 1];
            return n;
        }
    }
}
