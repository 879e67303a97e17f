using UnityEngine;

namespace WWFlyers {
    /// <summary>A soldier caught in a blast: a copy of his body thrown through the air, tumbling, then gone.</summary>
    public class FlyingBody : MonoBehaviour {
        Vector3 vel, spin;
        float born;

        /// <summary>
        /// Marks the unit as thrown (so no corpse is left where he stood) and throws a copy of
        /// his art away from the blast, harder the nearer he was.
        /// </summary>
        public static void Launch(Transform unit, Vector3 blastCentre, float radius) {
            if (unit.TryGetComponent(out Damageable d)) d.Thrown = true;
            if (Application.isBatchMode || unit.childCount == 0) return;
            var art = unit.GetChild(0);
            var go = Object.Instantiate(art.gameObject, art.position, art.rotation);
            go.name = "FlyingBody";
            go.transform.localScale = art.lossyScale;
            var away = unit.position - blastCentre;
            away.y = 0f;
            float push = Mathf.Lerp(22f, 8f, away.magnitude / Mathf.Max(1f, radius));
            var body = go.AddComponent<FlyingBody>();
            body.vel = away.normalized * push + Vector3.up * push * 1.2f;
            body.spin = Random.insideUnitSphere * 600f;
            body.born = Time.time;
        }

        void Update() {
            if (Time.time - born > 8f) { Destroy(gameObject); return; }
            if (vel == Vector3.zero) return;   // landed: lies still
            float dt = Time.deltaTime;
            vel += Physics.gravity * dt;
            var p = transform.position + vel * dt;
            float ground = BattleCatalog.TerrainHeight(p.x, p.z);
            if (p.y <= ground) { p.y = ground; vel = Vector3.zero; }
            transform.position = p;
            transform.Rotate(spin * dt, Space.World);
        }
    }
}
