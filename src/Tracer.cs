using UnityEngine;

namespace WWFlyers
{
    /// Spawns a bullet with a short glowing trail and, unless told not to,
    /// reports the shot over the network.
    public static class Tracer
    {
        static Material mat;

        /// A bullet shown for someone else's shot — not reported, trail only, never hurts.
        public static void FireVisual(Vector3 from, Vector3 dir, float speed, float width, Vector3 inherited = default)
        {
            // The return value is used at once to mark the bullet as trail only; damage is 0 and
            // there is no owner, so it can hurt nothing.
            Fire(from, Quaternion.LookRotation(dir), null, speed, 0, inherited, width: width, record: false).visualOnly = true;
        }

        public static Projectile Fire(Vector3 from, Quaternion rot, Owner owner,
                                      float speed, float damage, Vector3 inherited,
                                      float life = 1.4f, float width = 0.18f, bool record = true)
        {
            if (record)
            {
                // A netId of 0 is sent when the shooter has no owner or no Damageable.
                var ownerNetId = owner != null && owner.TryGetComponent<Damageable>(out var d) ? d.netId : (ushort)0;
                // The sent velocity includes the inherited part, so remote trail-only copies fly
                // the same path.
                WWFlyers.Net.NetEvents.Shot(from, rot * Vector3.forward * speed + inherited, width, ownerNetId);
            }
            var go = new GameObject("Tracer");
            go.transform.SetPositionAndRotation(from, rot);
            var p = go.AddComponent<Projectile>();
            // Life is set here because the caller may pass a value different from the Projectile
            // default.
            p.owner = owner; p.speed = speed; p.damage = damage; p.inheritedVelocity = inherited; p.life = life;
            var tr = go.AddComponent<TrailRenderer>();
            // Shared material, built once.
            if (mat == null) mat = new Material(Shader.Find("Sprites/Default"));
            tr.material = mat;
            // A 0.035 s trail with a width tapering to zero draws a short streak behind the
            // bullet.
            tr.time = 0.035f; tr.startWidth = width; tr.endWidth = 0f;
            tr.startColor = new Color(1f, 0.9f, 0.5f); tr.endColor = new Color(1, 0.5f, 0.1f, 0);
            return p;
        }
    }
}
