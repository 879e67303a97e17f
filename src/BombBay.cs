using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    public class BombBay : MonoBehaviour
    {
        public int bombs = 6;
        public int max = 6;
        public float reload = 8f;
        public float cooldown = 0.45f;
        public static int Dropped;
        /// <summary>Offset of the release station below the airframe's centreline.</summary>
        public Vector3 dropPoint = new Vector3(0f, -0.6f, 0f);
        float nextDrop, reloadAt;
        Owner owner;

        /// <summary>Minimum belly-to-ground dot for a release: the aircraft must be upright with
        /// its underside toward the ground (within ~76 degrees of level).</summary>
        public const float MinBellyUp = 0.25f;
        void Awake() { owner = GetComponent<Owner>(); plane = GetComponent<PlaneController>(); }
        PlaneController plane;

        void Update()
        {
            // Adds one bomb per reload interval until max; e.g. reload 8 refills an empty bay of 6
            // in about 48 s.
            if (bombs < max && Time.time > reloadAt) { bombs++; reloadAt = Time.time + reload; }
        }

        /// <summary>True when the aircraft is upright enough to release a bomb.</summary>
        public bool BellyToGround => transform.up.y > MinBellyUp;

        public bool Drop()
        {
            // Every rejection happens before any state changes, so a refused drop consumes no bomb
            // and no cooldown.
            if (bombs <= 0 || Time.time < nextDrop || !BellyToGround || MatchManager.RoundOver) return false;
            bombs--;
            nextDrop = Time.time + cooldown;
            Dropped++;
            // Starts the reload timer only if it was idle, so repeated drops don't push back a
            // reload already under way.
            if (Time.time > reloadAt) reloadAt = Time.time + reload;
            // Clients ask the host for the real bomb and only spawn a visual copy, so damage is
            // decided in one place.
            if (NetSession.IsClientMode)
            {
                NetSession.I.SendBomb();
                PuppetWorld.LaunchVisualBomb(transform.TransformPoint(dropPoint), plane != null ? plane.Velocity : Vector3.zero);
                return true;
            }
            var ord = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            // The collider is removed so the bomb's own raycast never hits itself.
            Destroy(ord.GetComponent<Collider>());
            ord.transform.localScale = new Vector3(0.9f, 1.4f, 0.9f);
            ord.GetComponent<Renderer>().material.color = new Color(0.12f, 0.12f, 0.12f);
            ord.name = "Bomb";
            // Whistle + smoke trail ride the stepped ordnance from release to impact.
            FxLibrary.AttachBombWhistle(ord);
            FxLibrary.AttachShellSmoke(ord.transform);
            ord.transform.position = transform.TransformPoint(dropPoint);
            ord.transform.rotation = transform.rotation * Quaternion.Euler(90f, 0, 0);
            var b = ord.AddComponent<Bomb>();
            b.owner = owner;
            b.Launch(plane != null ? plane.Velocity : Vector3.zero);
            // Announce the ordnance so every client sees and hears it.
            NetEvents.Launch(ord.transform.position, plane != null ? plane.Velocity : Vector3.zero, (byte)0, owner != null && owner.TryGetComponent<Damageable>(out var od) ? od.netId : (ushort)0);
            if (FxLibrary.I != null) FxLibrary.Play(FxLibrary.I.bombDrop, ord.transform.position, 0.8f);
            return true;
        }
    }
}
