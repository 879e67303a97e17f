using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>Fires a gun's shell: a Bomb in flight with the gun's blast, announced to the clients.</summary>
    public static class Shell {
        /// <summary>
        /// A tank's shell is shellKind 1; an artillery or player cannon's is 2, which also bursts
        /// beside enemy planes. Returns the shell so a camera can ride it.
        /// </summary>
        public static GameObject Launch(GameObject prefab, Vector3 from, Vector3 velocity, Owner owner,
            float radius, float damage, float fxScale, ushort ownerNetId) {
            var go = Object.Instantiate(prefab, from, Quaternion.LookRotation(velocity));
            go.name = "Shell";
            // The shell steps itself with raycasts; its own collider would stop them.
            foreach (var c in go.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(c);
            var b = go.AddComponent<Bomb>();
            b.owner = owner;
            b.radius = radius;
            b.damage = damage;
            b.fxScale = fxScale;
            b.shellKind = (byte)(owner != null && owner.TryGetComponent(out Damageable d) && d.kind == TargetKind.Tank ? 1 : 2);
            b.Launch(velocity);
            FxLibrary.AttachShellSmoke(go.transform);
            NetEvents.Launch(from, velocity, b.shellKind, ownerNetId);
            return go;
        }
    }
}
