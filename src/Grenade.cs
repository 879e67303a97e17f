/*
 * Flies a grenade as a sphere with no collider, moved by hand each frame under gravity, and
 * detonates it when it reaches the terrain. Launch builds the object, and for the damaging copy it
 * also sends a network launch event. Visual copies follow the same arc but only show the blast.
 * Detonate applies area damage within Radius, broadcasts a boom event and removes the object.
 */
using System.Collections.Generic;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>A thrown bomb (shell-style flight), detonates in a small radius.</summary>
    public class Grenade : MonoBehaviour {
        public Owner owner;
        // The client's copy: same arc, no damage.
        public bool visualOnly;

        public const float Radius = 7.5f;
        public const byte LaunchKind = 3;
        public const byte BoomKind = 103;

        Vector3 vel;
        float t;
        Vector3 spin;

        public static GameObject Launch(Vector3 from, Vector3 vel, Owner owner, bool visual) {
            var g = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            // Without a collider the sphere does not collide with anything, so ground contact is
            // found from the terrain height instead.
            Destroy(g.GetComponent<Collider>());
            g.name = visual ? "Grenade (visual)" : "Grenade";
            g.transform.position = from;
            g.transform.localScale = new Vector3(0.55f, 0.7f, 0.55f); // reads closer to a real stick grip than a ball
            var r = g.GetComponent<Renderer>();
            r.material.color = new Color(0.16f, 0.20f, 0.10f);
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var gr = g.AddComponent<Grenade>();
            gr.vel = vel; gr.owner = owner; gr.visualOnly = visual;
            gr.spin = Random.insideUnitSphere * 540f;
            if (!visual) NetEvents.Launch(from, vel, Grenade.LaunchKind, 0);
            return g;
        }

        void Update() {
            float dt = Time.deltaTime;
            t += dt;
            // Velocity is updated before position, so each frame moves along the newly accelerated
            // velocity.
            vel += Physics.gravity * dt;
            transform.position += vel * dt;
            transform.Rotate(spin * dt, Space.World);

            Vector3 p = transform.position;
            // It counts as landed within 0.15 of the terrain height. Anything still flying after 8
            // seconds is removed without a blast.
            if (p.y <= BattleCatalog.TerrainHeight(p.x, p.z) + 0.15f) { Detonate(p); return; }
            if (t > 8f) Destroy(gameObject); // failsafe: never let one linger
        }

        void Detonate(Vector3 p) {
            if (!visualOnly) {
                // Damage comes only from the non-visual copy and only while the round is running.
                // Structures and planes are never hit.
                if (!MatchManager.RoundOver) {
                    foreach (var d in new List<Damageable>(Damageable.All)) {
                        if (d == null || d.Dead || d.kind == TargetKind.Structure || d.kind == TargetKind.Plane) continue;
                        // Same-team units are spared only when there is an owner, the team is not
                        // Neutral and friendly fire is off.
                        if (owner != null && d.team == owner.team && d.team != Team.Neutral && !MatchRules.FriendlyFire) continue;
                        float dist = Vector3.Distance(p, d.transform.position);
                        if (dist > Radius) continue;
                        // Soldiers inside the radius are flung and killed outright. Anything else
                        // takes 35 at the centre, falling linearly to 10.5 at the edge; for
                        // example, a unit 3.75 away takes 22.75.
                        if (d.kind == TargetKind.Soldier) {
                            FlyingBody.Launch(d.transform, p, Radius);
                            d.Hit(9999f, owner);
                        }
                        else d.Hit(35f * (1f - dist / Radius * 0.7f), owner);
                    }
                }
                // This is sent even when the round is over. The team byte is 0 when there is no
                // owner.
                NetEvents.Boom(p, Grenade.BoomKind, false, owner != null ? (byte)owner.team : (byte)0);
            }
            FxLibrary.BombImpact(p, 0.9f);
            Destroy(gameObject);
        }
    }
}
