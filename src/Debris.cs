/*
 * Applies gravity and spin each frame; on reaching the terrain, pins the chunk to ground height,
 * plays an impact effect and stops updating.
 */
using UnityEngine;

namespace WWFlyers {
    /// <summary>A chunk of a wrecked plane falling and tumbling until it strikes the ground.</summary>
    public class Debris : MonoBehaviour {
        public Vector3 vel;
        public bool big;
        public Vector3 spin;

        void Update() {
            float dt = Time.deltaTime;
            vel += Physics.gravity * dt;
            var p = transform.position + vel * dt;
            transform.Rotate(spin * dt, Space.World);
            float ground = BattleCatalog.TerrainHeight(p.x, p.z);
            if (p.y > ground) { transform.position = p; return; }
            transform.position = new Vector3(p.x, ground, p.z);
            FxLibrary.DebrisImpact(transform.position, big);
            enabled = false;
            // Big chunks stay for 20 seconds and small ones for 8 before removal.
            Destroy(gameObject, big ? 20f : 8f);
        }
    }
}
