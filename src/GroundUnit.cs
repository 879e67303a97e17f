using UnityEngine;

namespace WWFlyers {
    /// <summary>
    /// Behaviour for anything that shoots from the ground. Men, tanks and guns differ only
    /// in how they choose a target and how often they fire, so the movement and the trigger
    /// live here and the rest is left to the subclasses.
    /// </summary>
    public abstract class GroundUnit : MonoBehaviour {
        public Team team;

        public float speed = 5f;
        public float range = 60f;
        public float fireInterval = 1f;

        // Stops this far short of the enemy TRENCH so the two armies meet at the contact line
        // rather than marching onto the other side's breast works.
        public float stopShortOfEnemy = 40f;

        protected Owner owner;
        protected Damageable dmg;
        protected Damageable target;

        float retarget;
        float nextFire;
        Vector3 wander;

        protected abstract int TargetMask { get; }
        protected abstract void Fire(Damageable t);

        protected virtual void Awake() {
            owner = GetComponent<Owner>();
            dmg = GetComponent<Damageable>();
            // Random offsets stagger retargeting and firing so units spawned together do not act
            // in lockstep.
            retarget = Random.value;
            nextFire = Time.time + Random.value;
        }

        protected virtual Damageable PickTarget() => Damageable.Nearest(team, transform.position, range, TargetMask);

        protected virtual void Update() {
            // A dead unit or finished round freezes the unit in place.
            if (dmg.Dead || MatchManager.RoundOver) return;

            float dt = Time.deltaTime;

            retarget -= dt;
            if (retarget <= 0f) {
                retarget = 0.4f + Random.value * 0.3f;
                target = PickTarget();
                // A small sideways drift, at most 0.3 before normalising, so the advance does not
                // form perfect files.
                wander = new Vector3(Random.Range(-1f, 1f), 0f, 0f) * 0.3f;
            }

            if (target != null && !target.Dead) {
                Face(target.transform.position, 6f, dt);
                if (Time.time >= nextFire) {
                    nextFire = Time.time + fireInterval * Random.Range(0.8f, 1.25f);
                    Fire(target);
                }
                // Stands still while engaged; it resumes advancing only once no live target is
                // held.
                return;
            }

            // Nobody in range: advance toward the enemy, holding short of their earthworks.
            float hold = BattleCatalog.I.TrenchZ(TeamInfo.Opposite(team)) + (team == Team.Allies ? -1f : 1f) * stopShortOfEnemy;
            Vector3 here = transform.position;
            // Past the hold line the unit stops but keeps being snapped to the terrain.
            bool shortOfHold = (team == Team.Allies && here.z < hold) || (team == Team.Central && here.z > hold);
            if (shortOfHold) {
                var fwd = new Vector3(wander.x, 0f, team == Team.Allies ? 1f : -1f).normalized;
                Face(here + fwd * 10f, 4f, dt);
                here += fwd * speed * dt;
            }

            // Keep them standing on the ground rather than floating over a valley.
            here.y = BattleCatalog.TerrainHeight(here.x, here.z);
            transform.position = here;
        }

        protected void Face(Vector3 worldPoint, float turn, float dt) {
            var to = worldPoint - transform.position;
            to.y = 0f;
            // Avoids LookRotation on a near-zero vector when the point is directly above or below.
            if (to.sqrMagnitude < 0.01f) return;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(to), 1f - Mathf.Exp(-turn * dt));
        }

        protected Vector3 AimPoint(Damageable t) {
            // The middle of the target's collider, or a little above its pivot without one.
            var c = t.GetComponent<Collider>();
            return c != null ? c.bounds.center : t.transform.position + Vector3.up;
        }
    }
}
