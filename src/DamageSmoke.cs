/*
 * Watches the unit's Damageable each frame and parents one more FxLibrary effect to it for each
 * health stage reached, sized and raised by its kind.
 */
using UnityEngine;

namespace WWFlyers {
    /// <summary>A damaged unit smokes below 60% health and burns below 30%.</summary>
    public class DamageSmoke : MonoBehaviour {
        float scale = 1f;
        int shown;
        Damageable dmg;

        public static DamageSmoke AddTo(GameObject go, TargetKind kind) {
            var s = go.AddComponent<DamageSmoke>();
            // Tank 2, gun 1.5, anything else 1.
            s.scale = kind == TargetKind.Tank ? 2f : kind == TargetKind.Gun ? 1.5f : 1f;
            return s;
        }

        void Start() { dmg = GetComponent<Damageable>(); }

        void Update() {
            if (dmg == null || FxLibrary.I == null) return;
            float f = dmg.Health / dmg.maxHealth;
            int stage = f < 0.3f ? 2 : f < 0.6f ? 1 : 0;
            // A drop from full to 25% gives stage 2, so smoke and then fire spawn in the same
            // frame; a missing prefab still counts as shown.
            while (shown < stage) {
                shown++;
                var prefab = shown == 1 ? FxLibrary.I.smokeTrail : FxLibrary.I.fireLoop;
                if (prefab == null) continue;
                var fx = Instantiate(prefab, transform);
                fx.transform.localPosition = Vector3.up * scale;
                fx.transform.localScale = Vector3.one * scale;
            }
        }
    }
}
