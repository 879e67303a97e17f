using UnityEngine;

namespace WWFlyers
{
    // AI pilot: flies toward combat along the team's bearing, chases the nearest
    // enemy, and fires guns when roughly on target.
    [RequireComponent(typeof(PlaneController))]
    public class BotPilot : MonoBehaviour
    {
        PlaneController pc;
        PlaneGuns guns;
        BombBay bay;
        Owner owner;
        Damageable dmg;
        Damageable target;
        float retarget;
        Vector3 aimPoint;
        bool haveAim;
        float breakOffUntil;
        float lastBomb;
        bool groundAttacker; // ground attacker: prefers tanks and guns over planes
        // Skill scales lead prediction; low skill widens the firing cone.
        public float skill = 0.6f;

        void Start()
        {
            pc = GetComponent<PlaneController>();
            guns = GetComponent<PlaneGuns>();
            bay = GetComponent<BombBay>();
            owner = GetComponent<Owner>();
            dmg = GetComponent<Damageable>();
            pc.throttle = 0.6f;
            // Random initial countdown staggers retargeting so bots spawned together don't all
            // search on the same frame.
            retarget = Random.value;
            groundAttacker = Random.value < 0.5f;
        }

        static readonly int GroundMask = Damageable.Mask(TargetKind.Tank, TargetKind.Gun, TargetKind.Soldier);
        static readonly int AirMask = Damageable.Mask(TargetKind.Plane);

        // Bots also hunt human gunners: a player on a turret is otherwise left alone.
        static Damageable HumanGunner(Team team, Vector3 from, float maxDist)
        {
            Damageable best = null; float bd = maxDist * maxDist;
            var all = Damageable.All;
            for (int i = 0; i < all.Count; i++)
            {
                var d = all[i];
                // Unlike Nearest, this scan has no null check, so All must hold no destroyed
                // entries here.
                if (d.Dead || d.kind != TargetKind.Gun || d.team == team || d.team == Team.None) continue;
                var o = d.GetComponent<Owner>();
                if (o == null || !o.isHuman) continue;
                float dd = (d.transform.position - from).sqrMagnitude;
                if (dd < bd) { bd = dd; best = d; }
            }
            return best;
        }

        void Update()
        {
            if (dmg.Dead) return;
            var cat = BattleCatalog.I;
            float ground = BattleCatalog.TerrainHeight(transform.position.x, transform.position.z);
            float alt = transform.position.y - ground;

            retarget -= Time.deltaTime;
            if (retarget <= 0f || target == null || target.Dead)
            {
                retarget = 1.5f + Random.value;
                // Ground attackers prefer tanks and guns; gunners hunt air.
                int priority = Damageable.Mask(TargetKind.Tank, TargetKind.Gun);
                // Nearby enemy planes first...
                var near = Damageable.Nearest(owner.team, transform.position, groundAttacker ? 200f : 380f, AirMask);
                // ...then, sometimes, human gunners on turrets...
                var gunner = HumanGunner(owner.team, transform.position, 2600f);
                // A plane inside the close radius always wins; ground attackers use a shorter
                // radius, 200 versus 380.
                if (near != null) target = near;
                else if (gunner != null && Random.value < (groundAttacker ? 0.55f : 0.3f)) target = gunner;
                else if (groundAttacker)
                {
                    // ...then tanks and guns, planes, and any other ground target.
                    target = Damageable.Nearest(owner.team, transform.position, 2400f, priority);
                    // Ground attackers fall back to planes only within 700, then any ground target
                    // within 1400.
                    if (target == null) target = Damageable.Nearest(owner.team, transform.position, 700f, AirMask);
                    if (target == null) target = Damageable.Nearest(owner.team, transform.position, 1400f, GroundMask);
                }
                else
                {
                    target = Damageable.Nearest(owner.team, transform.position, 1500f, AirMask);
                    if (target == null) target = Damageable.Nearest(owner.team, transform.position, 2400f, priority);
                    if (target == null) target = Damageable.Nearest(owner.team, transform.position, 1400f, GroundMask);
                }
            }
            bool airTarget = target != null && target.kind == TargetKind.Plane;
            haveAim = target != null;
            if (haveAim)
            {
                aimPoint = target.transform.position;
                if (airTarget)
                {
                    // Simple lead prediction.
                    var tpc = target.GetComponent<PlaneController>();
                    float dist = Vector3.Distance(transform.position, aimPoint);
                    // Leads by the target's travel during the shot's flight, using 430 as the
                    // projectile speed, scaled by skill; e.g. 430 m away, skill 0.6 gives 0.6 s of
                    // target velocity.
                    if (tpc != null) aimPoint += tpc.Velocity * (dist / 430f) * skill;
                }
                else aimPoint += Vector3.up * 30f; // approach ground targets from above
            }
            else
            {
                // No target: wander along the enemy's trench line.
                var enemy = TeamInfo.Opposite(owner.team);
                // The instance id offsets the phase so bots wander to different points along the
                // trench, ±200 around it.
                var wander = cat.TrenchPoint(enemy, Mathf.Sin(Time.time * 0.05f + GetInstanceID()) * 200f);
                aimPoint = wander + Vector3.up * 90f;
            }
            if (Mathf.Abs(transform.position.x) > cat.fieldHalfWidth + 300f || Mathf.Abs(transform.position.z) > cat.fieldHalfLength + 500f)
                aimPoint = new Vector3(0, ground + 100f, 0); // head back toward the field, never out of it

            // Too low while attacking a ground target: break off and climb.
            if (!airTarget && haveAim && alt < 110f) breakOffUntil = Time.time + 4f;
            if (Time.time < breakOffUntil)
                aimPoint = transform.position + transform.forward * 400f + Vector3.up * 200f;
            // Triggers on too high, too steep a climb, near-stall while climbing, or a steep dive
            // below 450 m.
            if (alt > 300f || transform.forward.y > 0.62f || pc.speed < pc.stallSpeed + 9f && transform.forward.y > 0.15f || transform.forward.y < -0.38f && alt < 450f)
            {
                // Recover toward the altitude band: descend above 300 m, climb below 160 m.
                var f = transform.forward; f.y = 0; f = f.sqrMagnitude < 0.01f ? Vector3.forward : f.normalized;
                // The vertical offset is never positive above 300 m and never negative below 160
                // m; between 160 and 300 it is zero, flying level.
                aimPoint = transform.position + f * 500f + Vector3.up * (alt > 300f ? Mathf.Min(0f, 200f - alt) : Mathf.Max(0f, 160f - alt));
                // Aim stays only during a low steep dive, so guns don't fire while recovering from
                // other states.
                haveAim = transform.forward.y < -0.38f && alt < 450f && haveAim;
                breakOffUntil = 0f;
            }
            var match = MatchManager.I;
            float bx = match != null ? match.boundsX : 800f, bz = match != null ? match.boundsZ : 1050f;
            var ahead = transform.position + transform.forward * pc.speed * 3.5f;
            // Checks both the current position and where the plane will be in 3.5 s so the turn
            // starts before the boundary.
            if (Mathf.Abs(transform.position.x) > bx - 300f || Mathf.Abs(transform.position.z) > bz - 350f
                || Mathf.Abs(ahead.x) > bx - 150f || Mathf.Abs(ahead.z) > bz - 200f)
            {
                aimPoint = new Vector3(0f, ground + 130f, 0); // turn back toward the field centre
                breakOffUntil = 0; haveAim = false;
            }

            bool bombRun = !airTarget && haveAim && target != null && bay != null && bay.bombs > 0
                && (aimPoint - (target.transform.position + Vector3.up * 30f)).sqrMagnitude < 1f;
            Steer(aimPoint, ground, alt, bombRun, bombRun ? target.transform.position : Vector3.zero);

            if (MatchManager.RoundOver) { guns.firing = false; return; } // engine stays up; guns hold fire
            Shoot(airTarget, transform.position);
        }

        void Steer(Vector3 point, float ground, float alt, bool bombRun = false, Vector3 bombTarget = default)
        {
            Vector3 to = point - transform.position;
            Vector3 local = transform.InverseTransformDirection(to.normalized);
            // Atan2 of sideways over up gives the roll angle that would put the target above the
            // canopy.
            float bankToTarget = Mathf.Atan2(local.x, local.y) * Mathf.Rad2Deg;        // bank angle toward the target around the nose
            float pitchErr = Mathf.Acos(Mathf.Clamp(local.z, -1, 1)) * Mathf.Rad2Deg;
            float sx = Mathf.Clamp(bankToTarget / 35f, -1f, 1f);
            if (pitchErr < 3f) sx = 0f; // on target: don't wobble the stick
            // Pull is cut to 15% when the target lies well off to the side, so the plane rolls
            // before pulling; targets behind (over 120°) still get full pull.
            float sy = Mathf.Clamp01(pitchErr / 18f) * (Mathf.Abs(bankToTarget) < 70f || pitchErr > 120f ? 1f : 0.15f);
            if (pitchErr < 3f) sy = Mathf.Clamp(local.y * 8f, -1f, 1f);
            // Rudder stays neutral unless a turn or bomb run sets it.
            float rudder = 0f;
            // Roll angle about the nose (0 = level).
            float rollApprox = Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg;
            if (bombRun) BombRunControls(bombTarget, out sx, out sy, out rudder);
            else if (Mathf.Abs(Mathf.DeltaAngle(0f, rollApprox + bankToTarget)) > 100f) // target far off the current bank
                UprightTurn(to, out sx, out sy, out rudder);
            var aheadFlight = transform.position + transform.forward * pc.speed * 3f;
            var midFlight = transform.position + transform.forward * pc.speed * 1.5f;
            float clearanceAhead = Mathf.Min(
                aheadFlight.y - BattleCatalog.TerrainHeight(aheadFlight.x, aheadFlight.z),
                midFlight.y - BattleCatalog.TerrainHeight(midFlight.x, midFlight.z));
            // Also recover when the current sink rate would reach the ground within 4.5 s.
            float vertSpeed = transform.forward.y * pc.speed;
            // Time to ground is altitude over sink rate; e.g. alt 40 at -10 m/s gives 4 s, which
            // triggers recovery.
            bool sinkingToGround = vertSpeed < -2f && alt / -vertSpeed < 4.5f;
            // Ground recovery runs before collision avoidance and returns early, so terrain always
            // takes priority over dodging planes.
            if ((alt < 110f && transform.up.y < 0.35f || alt < 70f || clearanceAhead < 55f) || sinkingToGround)
            {
                // Snap recovery: roll toward level and pull up with added throttle.
                float rs = Mathf.Abs(transform.right.y) > 0.3f ? -Mathf.Sign(-transform.right.y) * 0.8f : Mathf.Clamp(sx, -0.6f, 0.6f);
                pc.stick = new Vector2(rs, transform.up.y > 0.35f ? 1f : transform.up.y > -0.2f ? 0.3f : 0f);
                pc.yawInput = 0; pc.throttleDelta = 0.5f;
                return;
            }
            // Collision avoidance: climb or bank away from any plane close ahead.
            foreach (var d in Damageable.All)
            {
                if (d == dmg || d.kind != TargetKind.Plane || d.Dead) continue;
                var dir = d.transform.position - transform.position;
                float dist = dir.magnitude;
                if (dist > 110f) continue;
                Vector3 local2 = transform.InverseTransformDirection(dir / Mathf.Max(0.1f, dist));
                // Only planes within about 57° of the nose count; those beside or behind are
                // ignored.
                if (local2.z < 0.55f) continue;
                pc.stick = new Vector2(local2.x >= 0 ? -1 : 1, local2.y > 0 ? -0.6f : 0.8f);
                pc.yawInput = 0;
                return;
            }
            // Stick moves at most 2.2 per second toward the command to avoid abrupt control jumps.
            pc.stick = Vector2.MoveTowards(pc.stick, new Vector2(sx, sy), 2.2f * Time.deltaTime);
            pc.yawInput = rudder;
            float throttleCmd = pitchErr > 50f ? 1f : pitchErr < 10f ? -0.3f : 0f;
            if (pc.throttle > 0.78f && throttleCmd > 0) throttleCmd = 0;
            if (pc.throttle < 0.5f && throttleCmd < 0) throttleCmd = 0;
            // Below 40% throttle the bot always adds throttle, overriding the cut for an on-target
            // nose.
            if (pc.throttle < 0.4f) throttleCmd = 0.5f;
            pc.throttleDelta = throttleCmd;
        }

        /// <summary>Coordinated banked turn toward the aim point; levels the wings first when
        /// inverted, pointing straight up or down, or already over the aim point.</summary>
        void UprightTurn(Vector3 to, out float sx, out float sy, out float rudder)
        {
            Vector3 to2 = to; to2.y = 0;
            Vector3 f2 = transform.forward; f2.y = 0;
            float rollDeg = Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg;
            float pitchDeg = Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            // Turning is not attempted inverted, nose vertical, or directly over the aim point;
            // wings are levelled first.
            if (transform.up.y < 0.3f || f2.sqrMagnitude < 0.01f || to2.sqrMagnitude < 1f)
            {
                sx = Mathf.Clamp(-rollDeg / 25f, -1f, 1f);
                sy = 0f; rudder = 0f;
                return;
            }
            float heading = Vector3.SignedAngle(f2, to2, Vector3.up); // signed degrees toward the aim
            // Sharper turns, beyond 90° off heading, allow 60° bank instead of 45°.
            float wanted = Mathf.Abs(heading) > 90f ? 60f : 45f;      // bank limit
            float rollCmd = Mathf.Clamp(heading * 0.9f, -wanted, wanted);
            sx = Mathf.Clamp((rollCmd - rollDeg) / 25f, -1f, 1f);
            rudder = Mathf.Clamp(heading / 15f, -1f, 1f);             // coordinate in small angles
            // Pitch toward the aim's climb angle, with extra back-stick while banked.
            float desiredPitch = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(to.normalized.y, -1f, 1f)) * Mathf.Rad2Deg, -30f, 25f);
            // Added back-stick grows with bank, up to 0.25 at 90°, to hold altitude in the turn.
            sy = Mathf.Clamp((desiredPitch - pitchDeg) / 12f + Mathf.Abs(Mathf.Sin(rollDeg * Mathf.Deg2Rad)) * 0.25f, -1f, 1f);
        }
        void BombRunControls(Vector3 targetPos, out float sx, out float sy, out float rudder)
        {
            Vector3 myPos = transform.position;
            Vector3 toT = targetPos - myPos; toT.y = 0;
            Vector3 f2 = transform.forward; f2.y = 0;
            float rollDeg = Mathf.Atan2(-transform.right.y, transform.up.y) * Mathf.Rad2Deg;
            float pitchDeg = Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg;
            if (transform.up.y < 0.3f || f2.sqrMagnitude < 0.01f)
            {
                sx = Mathf.Clamp(-rollDeg / 25f, -1f, 1f);
                sy = 0f; rudder = 0f;
                return;
            }
            float heading = toT.sqrMagnitude < 1f ? 0f : Vector3.SignedAngle(f2, toT, Vector3.up);
            float rollCmd = Mathf.Clamp(heading * 0.8f, -35f, 35f);
            sx = Mathf.Clamp((rollCmd - rollDeg) / 25f, -1f, 1f);
            rudder = Mathf.Clamp(heading / 15f, -1f, 1f);
            float agl = myPos.y - targetPos.y;
            // Holds about 140 m above the target: 0.12° pitch per metre of error, limited to 18°
            // down and 12° up.
            float pitchCmd = Mathf.Clamp((140f - agl) * 0.12f, -18f, 12f);
            sy = Mathf.Clamp((pitchCmd - pitchDeg) / 12f, -1f, 1f) + Mathf.Abs(Mathf.Sin(rollDeg * Mathf.Deg2Rad)) * 0.25f;
            sy = Mathf.Clamp(sy, -1f, 1f);
        }

        void Shoot(bool air, Vector3 p)
        {
            guns.firing = false;
            guns.assistTarget = target;
            guns.assist = air ? 0.75f : 0.85f; // aim assist strength
            // Opportunistic drop: releases whenever a tank or gun lies within 50 of the predicted
            // impact point, even off the current target.
            if (bay != null && bay.bombs > 0 && Time.time - lastBomb > 1f)
            {
                float alt = p.y - BattleCatalog.TerrainHeight(p.x, p.z);
                if (alt > 25f && alt < 320f)
                {
                    // Fall time from rest, t = √(2h/g); e.g. 100 m at 9.81 m/s² is about 4.5 s.
                    float tImpact = Mathf.Sqrt(2f * alt / -Physics.gravity.y);
                    var flatFwd = transform.forward; flatFwd.y = 0; flatFwd.Normalize();
                    // Assumes the bomb keeps the plane's full forward speed while falling and
                    // ignores the plane's vertical speed.
                    Vector3 impact = p + flatFwd * (pc.speed * tImpact);
                    var nearTarget = Damageable.Nearest(owner.team, impact, 50f, Damageable.Mask(TargetKind.Tank, TargetKind.Gun));
                    if (nearTarget != null && bay.Drop()) lastBomb = Time.time;
                }
            }
            if (!haveAim) return;
            Vector3 to = (air ? aimPoint : target.transform.position + Vector3.up * 1.5f) - p;
            float dist = to.magnitude;
            float ang = Vector3.Angle(transform.forward, to);
            // Firing cone and range; low skill widens the cone against planes.
            float gate = air ? 9f + (1f - skill) * 2f : 8f;
            float range = air ? 420f : 460f;
            if (dist < range && ang < gate) guns.firing = true;
            // Bomb runs: release when the target lies one fall distance ahead on the flight line.
            if (!air && bay != null && bay.bombs > 0 && Time.time - lastBomb > 1f)
            {
                // Height here is above the target, not the terrain below the plane, so it allows
                // releases down to 12 m.
                float alt = p.y - target.transform.position.y;
                if (alt > 12f && alt < 320f)
                {
                    float tImpact = Mathf.Sqrt(2f * alt / -Physics.gravity.y);
                    float along = pc.speed * tImpact;                    // distance the bomb carries forward while falling
                    Vector3 toT = target.transform.position - p; toT.y = 0;
                    Vector3 forward2 = transform.forward; forward2.y = 0; forward2.Normalize();
                    float ahead = Vector3.Dot(toT, forward2);            // target's distance ahead of us now
                    float lateral = Vector3.Cross(forward2, toT).y;      // sideways offset from the flight line
                    // Releases when the target sits within 42 of the carry distance and within 34
                    // of the flight line; Drop may still refuse.
                    if (Mathf.Abs(ahead - along) < 42f && Mathf.Abs(lateral) < 34f && bay.Drop()) lastBomb = Time.time;
                }
            }
        }
    }
}
