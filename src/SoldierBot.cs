using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>
    /// Ground infantry. Advances with the front, fires on whatever comes in range and now
    /// and then throws a grenade at an enemy soldier.
    /// </summary>
    public class SoldierBot : GroundUnit {
        protected override int TargetMask => Mask;
        SoldierAnim anim;

        // Grenades run on their own clock, independent of the rifle, and only at men.
        float nextGrenade, throwAt;
        Damageable throwTarget;

        protected override void Awake() {
            base.Awake();
            speed = 11f;
            range = 100f;
            fireInterval = 0.8f;
            anim = GetComponent<SoldierAnim>();
            nextGrenade = Time.time + Random.Range(6f, 22f);
        }

        protected override void Update() {
            base.Update(); // sets `target` and steps toward contact (plus the wander it uses)
            // Turns off engaged animation on death or round end, before the early return below.
            if (anim != null) anim.SetEngaged(target != null && !target.Dead && !dmg.Dead && !MatchManager.RoundOver);

            if (dmg.Dead || MatchManager.RoundOver) return;

            // A scheduled throw resolves first, on its own clock.
            if (throwTarget != null && Time.time >= throwAt) {
                ThrowGrenade(throwTarget);
                throwTarget = null;
            }
            else if (throwTarget == null && Time.time >= nextGrenade && target != null && !target.Dead
                     && target.kind == TargetKind.Soldier) {
                // Only throw when the man is within grenade range but not too close.
                float r = Vector3.Distance(transform.position, target.transform.position);
                // Misses outside 16 to 42 retry in 2 seconds instead of waiting the full interval.
                if (r > 16f && r < 42f) {
                    throwTarget = target;
                    throwAt = Time.time + 0.8f; // wind-up, then it comes over
                    nextGrenade = Time.time + Random.Range(14f, 28f);
                    if (anim != null) anim.OnGrenade();
                }
                else {
                    nextGrenade = Time.time + 2f; // try again shortly rather than forever
                }
            }
        }

        void ThrowGrenade(Damageable t) {
            // The target may have died during the 0.8 s wind-up; the throw is then dropped.
            if (t == null || t.Dead) return;
            var from = transform.position + Vector3.up * 3f + transform.forward * 0.8f;
            var to = t.transform.position + new Vector3(Random.Range(-2.5f, 2.5f), 0f, Random.Range(-2.5f, 2.5f));
            // Flight time grows with distance, within limits.
            float flightTime = Mathf.Clamp(Vector3.Distance(from, to) / 18f, 0.9f, 2.4f);
            float g = -Physics.gravity.y;
            var toTarget = to - from;
            // Vertical term adds g·flightTime/2 so the arc lands on the target after flightTime
            // despite gravity.
            var v = new Vector3(toTarget.x / flightTime, toTarget.y / flightTime + 0.5f * g * flightTime, toTarget.z / flightTime);
            Grenade.Launch(from, v, owner, false);
        }

        protected override void Fire(Damageable t) {
            if (anim != null) anim.OnShoot();
            // Half the shots at an aircraft are not taken at all.
            bool plane = t.kind == TargetKind.Plane;
            // The shooting animation still plays on a skipped shot.
            if (plane && Random.value > 0.5f) return;

            var from = transform.position + Vector3.up * 2f + transform.forward * 0.8f;
            var aim = AimPoint(t);

            // Leading a plane needs its velocity; everything else on the ground does
            // not move well enough for it to matter at this range.
            if (plane) {
                var pc = t.GetComponent<PlaneController>();
                // Lead scales with flight time at the 260 tracer speed: 130 units away leads by
                // half a second of velocity.
                if (pc != null) aim += pc.Velocity * Vector3.Distance(from, aim) / 260f;
            }

            // Aircraft get a wider spread.
            float spread = plane ? 6f : 3.5f;
            var rotation = Quaternion.LookRotation(aim - from)
                           * Quaternion.Euler(Random.Range(-spread, spread), Random.Range(-spread, spread), 0f);
            Tracer.Fire(from, rotation, owner, 260f, 3.5f, Vector3.zero, 1.2f, 0.1f, true);
        }

        static readonly int Mask = Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun, TargetKind.Plane);
    }
}
