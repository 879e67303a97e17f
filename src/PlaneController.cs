using UnityEngine;

namespace WWFlyers {
    /// <summary>
    /// Arcade flight model. Throttle sets the cruising speed, climbs cost speed and dives
    /// gain it, control authority fades toward the stall, and below the stall the nose drops.
    /// A human's plane takes its controls from PlaneInput; a bot writes them directly.
    /// Hitting the ground or another plane is fatal.
    /// </summary>
    public class PlaneController : MonoBehaviour {
        public float maxSpeed = 60f;           // m/s at full throttle in level flight
        public float agility = 1f;
        public float stallSpeed;               // set from maxSpeed when the plane starts
        public float throttle = 0.7f;          // 0..1
        public float throttleDelta;            // -1..1; full deflection moves the throttle half its range a second
        public float yawInput;                 // rudder, -1..1
        public Vector2 stick;                  // x roll (+ right), y pitch (+ nose up)
        public float speed;                    // airspeed, m/s

        float sink;
        Damageable dmg;
        PlaneInput input;
        PlaneGuns guns;
        BombBay bay;
        AudioSource engine;

        /// <summary>World velocity: along the nose, plus the sink of a stalled plane.</summary>
        public Vector3 Velocity => transform.forward * speed + Vector3.down * sink;

        void Start() {
            dmg = GetComponent<Damageable>();
            input = GetComponent<PlaneInput>();
            guns = GetComponent<PlaneGuns>();
            bay = GetComponent<BombBay>();
            stallSpeed = maxSpeed * 0.42f;
            speed = maxSpeed * 0.8f;
            dmg.Damaged += _ => { if (FxLibrary.I != null) FxLibrary.Play(FxLibrary.I.hits, transform.position, 0.7f); };
            if (FxLibrary.I != null && FxLibrary.I.engineLoop != null) {
                engine = gameObject.AddComponent<AudioSource>();
                engine.clip = FxLibrary.I.engineLoop;
                engine.loop = true;
                engine.spatialBlend = 1f;
                engine.volume = input != null ? 0.35f : 0.6f;
                engine.Play();
            }
        }

        void Update() {
            if (dmg.Dead) return;
            float dt = Time.deltaTime;
            if (input != null) ReadInput();
            throttle = Mathf.Clamp01(throttle + throttleDelta * 0.5f * dt);
            if (engine != null) engine.pitch = 0.8f + throttle * 0.5f;

            // Speed eases toward the throttle's cruise; gravity pulls along the nose.
            float cruise = maxSpeed * (0.4f + 0.6f * throttle);
            speed = Mathf.Clamp(speed + ((cruise - speed) * 0.35f + Physics.gravity.y * transform.forward.y * 0.8f) * dt, 0f, maxSpeed * 1.6f);
            float stall = Mathf.Clamp01(1f - speed / stallSpeed);
            float authority = Mathf.Clamp01((speed - stallSpeed * 0.5f) / stallSpeed);
            transform.rotation *= Quaternion.Euler(-stick.y * 45f * agility * authority * dt,
                yawInput * 30f * authority * dt, -stick.x * 140f * agility * authority * dt);
            // A banked plane turns toward its lower wing.
            transform.rotation = Quaternion.AngleAxis(-transform.right.y * 35f * authority * dt, Vector3.up) * transform.rotation;
            var droop = Vector3.Cross(transform.forward, Vector3.down);
            if (stall > 0f && droop.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.AngleAxis(stall * 70f * dt, droop.normalized) * transform.rotation;
            sink = stall * 10f;
            transform.position += Velocity * dt;

            var p = transform.position;
            if (p.y - BattleCatalog.TerrainHeight(p.x, p.z) < 1.2f) { dmg.Die(); return; }
            foreach (var d in Damageable.All) {
                if (d == dmg || d.Dead || d.kind != TargetKind.Plane || (d.transform.position - p).sqrMagnitude > 16f) continue;
                // Two planes that touch are both destroyed.
                d.Die();
                dmg.Die();
                return;
            }
        }

        void ReadInput() {
            stick = input.Stick;
            yawInput = input.Yaw;
            throttleDelta = input.ThrottleDelta;
            guns.firing = input.Fire;
            if (input.Bomb) bay.Drop();
            if (input.CameraToggle && Camera.main != null && Camera.main.TryGetComponent(out PlaneCam cam)) cam.cockpit = !cam.cockpit;
        }
    }
}
