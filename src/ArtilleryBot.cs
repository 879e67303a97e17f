using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>
    /// A gun that stays put and lobs shells on a ballistic arc across the field, which is
    /// the whole of what distinguishes it from a tank.
    /// </summary>
    public class ArtilleryBot : GroundUnit {
        protected override int TargetMask => Mask;

        protected override void Awake() {
            base.Awake();
            speed = 0f;
            // No movement at all; speed 0 leaves it where it was dug in.
            range = 1400f;       // across the whole field, not just the near end
            fireInterval = 7f;
        }

        protected override Damageable PickTarget() {
            // Tanks and guns first, three times in four; otherwise the nearest target.
            Damageable armor = Damageable.Nearest(team, transform.position, range, Damageable.Mask(TargetKind.Tank, TargetKind.Gun));
            if (armor != null && Random.value < 0.75f) return armor;
            return base.PickTarget();
        }

        protected override void Fire(Damageable t) {
            var barrel = transform.position + Vector3.up * 3f + transform.forward * 2f;
            var aim = AimPoint(t) + new Vector3(Random.Range(-14f, 14f), 0f, Random.Range(-14f, 14f));

            var flat = new Vector3(aim.x - barrel.x, 0f, aim.z - barrel.z);
            // Floored at 30 so a very close aim still gets a real arc and a nonzero direction.
            float dist = Mathf.Max(30f, flat.magnitude);

            // Launch at 45 degrees with the speed that reaches that range on level ground.
            float g = -Physics.gravity.y;
            // On level ground a 45° shot goes v²/g, so v = √(dist·g); 400 units at g 9.81 gives
            // about 62.6.
            float v = Mathf.Sqrt(dist * g);
            // Barrel height and terrain slope are ignored, so shots land off the aim on uneven
            // ground.
            var v0 = flat.normalized * v * 0.7071f + Vector3.up * v * 0.7071f;

            Shell.Launch(BattleCatalog.I.shellPrefab, barrel, v0, owner, 26f, 90f, 0.7f, 0);
            FxLibrary.MuzzleBlast(barrel, v0, 1.3f);
        }

        static readonly int Mask = Damageable.Mask(TargetKind.Soldier, TargetKind.Tank, TargetKind.Gun);
    }
}
