/*
 * Simulates one falling projectile per frame. Gravity bends its velocity, and a raycast along the
 * frame's step checks for a hit before the object moves. A non-visual shell detonates on impact or
 * when its lifetime runs out; shell kind 2 with an owner also bursts near an enemy plane. Detonate
 * damages nearby units, sends a network boom event, plays effects chosen by kind and destroys the
 * object. Launch only seeds the velocity.
 */
using System.Collections.Generic;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    public class Bomb : MonoBehaviour
    {
        /// <summary>How close an anti-air shell must pass to an enemy plane to burst in midair.</summary>
        public const float AirburstRadius = 16f;
        public const float ShellKillRadius = 24f;
        public const float BombScale = 2.5f;
        public const float NukeScale = 3f;
        public const float TankShellScale = 2.8f;
        /// <summary>
        /// Blast reach used by Detonate. It defaults to the airburst distance, so impacts and
        /// anti-air bursts share one radius unless a caller sets it.
        /// </summary>
        public float radius = AirburstRadius;
        public float damage = 120f;
        public float life = 25f;
        public float fxScale = 1f;
        public byte shellKind;
        public Owner owner;
        /// <summary>
        /// Set on copies that only show the projectile. They skip airbursts and Detonate, and
        /// vanish when their lifetime ends or when they strike a collider that belongs to no unit.
        /// </summary>
        public bool visualOnly;
        Vector3 vel;
        float t;

        public void Launch(Vector3 initialVelocity)
        {
            vel = initialVelocity;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            vel += Physics.gravity * dt;
            Vector3 step = vel * dt;

            // Anti-air shell: burst next to any enemy plane.
            if (shellKind == 2 && !visualOnly && owner != null && !MatchManager.RoundOver)
            {
                var all = Damageable.All;
                for (int i = 0; i < all.Count; i++)
                {
                    var d = all[i];
                    // Operator precedence makes the team check apply only while friendly fire is
                    // off; null, dead and non-plane units are skipped either way.
                    if (d == null || d.Dead || d.kind != TargetKind.Plane || d.team == owner.team && !MatchRules.FriendlyFire) continue;
                    // Compared on squared distance to avoid a square root per plane.
                    if ((d.transform.position - transform.position).sqrMagnitude < AirburstRadius * AirburstRadius) { Detonate(transform.position); return; }
                }
            }
            if (t > life)
            {
                if (visualOnly) Destroy(gameObject);
                else Detonate(transform.position);
                return;
            }
            // The ray covers this frame's step plus 0.1, so a collider within this frame's travel
            // is caught before the move. Trigger colliders are ignored.
            if (Physics.Raycast(transform.position, step.normalized, out var hit, step.magnitude + 0.1f, ~0, QueryTriggerInteraction.Ignore))
            {
                var hitUnit = hit.collider.GetComponentInParent<Damageable>();
                // A hit on the owner's own unit is ignored, so the shell can clear its launcher.
                bool own = hitUnit != null && owner != null && hitUnit.gameObject == owner.gameObject;
                if (visualOnly && hitUnit == null) { Destroy(gameObject); return; } // clients never explode locally
                if (!own && !visualOnly) { Detonate(hit.point); return; }
            }
            transform.position += step;
            if (step.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(step), 5f * dt);
        }

        void Detonate(Vector3 p)
        {
            // While the round is over, the loop runs over an empty list. No damage is dealt, but
            // the event and effects below still fire.
            foreach (var dmg in MatchManager.RoundOver ? new List<Damageable>() : new List<Damageable>(Damageable.All))
            {
                if (dmg == null || dmg.Dead || dmg.kind == TargetKind.Structure) continue;
                // Units on Team.None are never spared by this check, even when the owner is also
                // on Team.None.
                if (owner != null && dmg.team == owner.team && dmg.team != Team.None && !MatchRules.FriendlyFire) continue;
                float d = Vector3.Distance(p, dmg.transform.position);
                if (d > radius) continue;
                // Soldiers inside the radius are flung and killed outright, whatever their
                // distance.
                if (dmg.kind == TargetKind.Soldier)
                {
                    FlyingBody.Launch(dmg.transform, p, radius);
                    dmg.Hit(9999f, owner);
                    continue;
                }
                // Damage falls linearly from full at the centre to a quarter at the rim. With
                // radius 16 and damage 120, a unit 8 away gets fall 0.5 and takes 120 × 0.625 =
                // 75.
                float fall = 1f - Mathf.Clamp01(d / radius);
                dmg.Hit(damage * (0.25f + 0.75f * fall), owner);
            }
            NetEvents.Boom(p, (byte)(shellKind == 2 ? 101 : shellKind == 1 ? 102 : 100), false, owner != null ? (byte)owner.team : (byte)0);
            
            if (shellKind == 2) FxLibrary.ShellImpact(p, NukeScale);
            else if (shellKind == 1) FxLibrary.TankShellImpact(p, TankShellScale);
            else FxLibrary.BombImpact(p, BombScale);
            
            Destroy(gameObject);
        }
    }
}
