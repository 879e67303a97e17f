using System;
using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers {
    /// <summary>Hit points + death. Anything that can be shot/bombed uses this.</summary>
    public class Damageable : MonoBehaviour {
        public TargetKind kind = TargetKind.Soldier;
        public Team team;
        public float maxHealth = 20f;
        public int scoreValue = 10;
        public string displayName = "";
        public ushort netId;                 // synced id
        public int recId;                    // record id
        [Tooltip("Plays when destroyed.")] public GameObject deathFx;
        [Tooltip("Destroys this object after N seconds (0 or less = at once).")] public float destroyDelay = 0f;
        public static event Action<Damageable, Owner> AnyKilled;   // fires for ANY kill
        public event Action<Damageable, Owner> Killed;
        public event Action<float> Damaged; // raw damage dealt

        float health;
        bool healthInit;
        /// <summary>
        /// Health starts at maxHealth on first read, so a maxHealth set after construction but
        /// before any read is still honoured; the setter marks it initialised so a later read never
        /// resets it.
        /// </summary>
        public float Health { get { if (!healthInit) { health = maxHealth; healthInit = true; } return health; } private set { healthInit = true; health = value; } }
        public bool Dead { get; private set; }
        public Owner LastAttacker { get; private set; }
        public bool Thrown;   // knocked out of the cab — no corpse is left
        /// <summary>Everything currently alive, kept by OnEnable/OnDisable — lets callers find targets without scanning the whole scene.</summary>
        public static readonly List<Damageable> All = new List<Damageable>();
        void OnEnable() { All.Add(this); }
        void OnDisable() { All.Remove(this); }

        /// <summary>Nearest live damageable not on the given team within maxDist — indexes All.</summary>
        public static Damageable Nearest(Team team, Vector3 from, float maxDist, int kindMask) {
            // Compares squared distances to avoid a square root; only targets strictly closer than
            // maxDist qualify, and null is returned when none do.
            Damageable best = null; float bd2 = maxDist * maxDist;
            for (int i = 0; i < All.Count; i++) {
                var d = All[i];
                // Team.None is never a target, and neither is the caller's own team, so
                // unaffiliated objects are skipped even by a None caller.
                if (d.Dead || d.team == team || d.team == Team.None) continue;
                // Each kind is one bit at its enum value; e.g. Mask(kind 0, kind 2) gives 0b101 =
                // 5. Enum values of 32 or more would wrap the shift and alias lower kinds.
                if ((kindMask & (1 << (int)d.kind)) == 0) continue;
                float dd = (d.transform.position - from).sqrMagnitude;
                if (dd < bd2) { bd2 = dd; best = d; }
            }
            return best;
        }
        /// <summary>Bitmask for kinds (for Nearest's kindMask).</summary>
        public static int Mask(params TargetKind[] kinds) { int m = 0; foreach (var k in kinds) m |= 1 << (int)k; return m; }

        /// <summary>Set remaining HP as a 0..1 fraction of max. Clamped above 0 (still alive).</summary>
        public void SetHealthFraction(float f) { if (Dead) return; Health = Mathf.Max(0.01f, maxHealth * Mathf.Clamp01(f)); }
        /// <summary>Restore full HP.</summary>
        public void Heal() { health = maxHealth; healthInit = true; Dead = false; }

        public void Hit(float amount, Owner attacker) {
            // Zero or negative damage is ignored, so this cannot heal or revive.
            if (Dead || amount <= 0) return;
            // A null attacker keeps the previous LastAttacker, so kill credit goes to the last
            // known shooter.
            if (attacker != null) LastAttacker = attacker;
            Health -= amount;
            Damaged?.Invoke(amount);
            if (Health <= 0) Die();
        }

        public void Die() {
            if (Dead) return;
            // Dead is set before the effects and events so a Hit or Die raised from a Killed
            // handler returns at once instead of dying twice.
            Dead = true;
            Health = 0;
            FxLibrary.Explode(transform.position, deathFx, kind);
            if (kind == TargetKind.Soldier && !Thrown) Corpse.Spawn(transform);   // a dead body left where it fell — but not one knocked off their ride
            Killed?.Invoke(this, LastAttacker);
            AnyKilled?.Invoke(this, LastAttacker);
            if (destroyDelay <= 0) Destroy(gameObject);
            else Destroy(gameObject, destroyDelay);
        }
    }
}
