using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>
    /// Armor. Slow to reload, tough, and shoots only at things on the ground.
    /// </summary>
    public class TankBot : GroundUnit {
        protected override int TargetMask => Mask;

        protected override void Awake() {
            base.Awake();
            speed = 8f;
            range = 270f;
            fireInterval = 22f;
            stopShortOfEnemy = 90f;
        }

        protected override Damageable PickTarget() {
            // Half the time it takes the nearest tank or gun, if there is one.
            Damageable armor = Damageable.Nearest(team, transform.position, range, Damageable.Mask(TargetKind.Tank, TargetKind.Gun));
            // The coin flip is taken only when armor is in range; otherwise it goes straight to
            // crowd search.
            if (armor != null && Random.value < 0.5f) return armor;

            // Otherwise it shells the thickest crowd of enemy soldiers in range.
            const float PackRadius = 22f;
            Damageable best = null;
            int bestPack = 0;
            float bestDistSq = float.MaxValue;
            var all = Damageable.All;
            for (int i = 0; i < all.Count; i++) {
                var s = all[i];
                if (s.Dead || s.kind != TargetKind.Soldier || s.team == team || s.team == Team.Neutral) continue;
                float d = (s.transform.position - transform.position).sqrMagnitude;
                // Compared squared to skip the square root; soldiers within 40 are ignored.
                if (d > range * range || d < 40f * 40f) continue; // too close for a shell

                int pack = 0;
                var p = s.transform.position;
                for (int j = 0; j < all.Count; j++) {
                    var t = all[j];
                    // The count includes the candidate itself, so any valid soldier scores at
                    // least 1 and beats bestPack 0.
                    if (!t.Dead && t.kind == TargetKind.Soldier && t.team == s.team && (t.transform.position - p).sqrMagnitude < PackRadius * PackRadius) pack++;
                }

                // Ties go to the closer crowd.
                if (pack > bestPack || (pack == bestPack && d < bestDistSq)) {
                    best = s; bestPack = pack; bestDistSq = d;
                }
            }
            if (best != null) return best;

            // No crowd in range: take the nearest tank or gun if there is one.
            return Damageable.Nearest(team, transform.position, range, Damageable.Mask(TargetKind.Tank, TargetKind.Gun));
        }

        protected override void Fire(Damageable t) {
            var barrel = transform.position + Vector3.up * 3.5f + transform.forward * 5f;
            var wobble = Random.insideUnitSphere * 3f;
            var to = AimPoint(t) + wobble - barrel;
            float dist = to.magnitude;
            // Flat 130 speed along the line, plus an upward lift of 1.5% of the distance to offset
            // drop.
            var v0 = to / dist * 130f + Vector3.up * (dist * 0.015f);
            Shell.Launch(BattleCatalog.I.shellPrefab, barrel, v0, owner, 24f, 90f, 0.6f, 0);
            FxLibrary.MuzzleBlast(barrel, to, 1f);
        }

        static readonly int Mask = Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun);
    }
}
