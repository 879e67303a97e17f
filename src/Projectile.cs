/*
 * Moves a shot each frame along its facing plus an inherited velocity, raycasting across that
 * frame's step so the move never skips a collider in its path. On a hit it looks for a Damageable
 * in the hit object's parents. The owner's own plane is passed through. A visual-only shot stops
 * only on non-damageable geometry. Any other hit applies damage, spawns a spark and destroys the
 * shot.
 */
using UnityEngine;

namespace WWFlyers
{
    /// Straight-flying bullet: sweeps each frame's step with a raycast, damages what
    /// it hits and expires after its life.
    public class Projectile : MonoBehaviour
    {
        public Owner owner;
        public float speed = 420f;
        public float life = 1.4f;
        public float damage = 8f;
        public Vector3 inheritedVelocity;
        /// Set by Tracer for other planes' shots: trail only, no damage.
        public bool visualOnly;
        float t;

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (t > life) { Destroy(gameObject); return; }

            // With speed 420 and dt 0.02 the forward part of the step is 8.4 m.
            var step = (transform.forward * speed + inheritedVelocity) * dt;
            var spark = FxLibrary.I != null ? FxLibrary.I.hitSpark : null;
            if (Physics.Raycast(transform.position, step.normalized, out var hit, step.magnitude, ~0,
                                QueryTriggerInteraction.Ignore))
            {
                var d = hit.collider.GetComponentInParent<Damageable>();
                bool self = d != null && owner != null && d.gameObject == owner.gameObject;
                if (visualOnly && d == null) { Destroy(gameObject); return; }
                if (visualOnly) { transform.position += step; return; }
                if (!self)
                {
                    // Damage is skipped once the round is over, and for same-team targets unless
                    // friendly fire is on; a shot with no owner damages any target.
                    if (d != null && !MatchManager.RoundOver &&
                        (owner == null || d.team != owner.team || MatchRules.FriendlyFire))
                        d.Hit(damage, owner);
                    FxLibrary.Spawn(spark, hit.point, 1.5f, 1.0f);
                    Destroy(gameObject);
                    return;
                }
            }
            transform.position += step;
        }
    }
}
