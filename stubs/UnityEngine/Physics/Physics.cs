// Stand-in for Unity (UnityEngine): Physics, gravity and ray casts against the colliders of active objects.
using UnityStandIn;

namespace UnityEngine {
    /// <summary>Gravity and ray queries; no bodies are simulated.</summary>
    public static class Physics {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>The nearest enabled collider on an active object in a layer of layerMask that the ray enters within maxDistance.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
                int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            float best = maxDistance;
            foreach (var c in World.Colliders) {
                if (!c.enabled || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                    || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.gameObject.activeInHierarchy) continue;
                if (c.Raycast(origin, dir, best, out float d, out var n) && d <= best) {
                    best = d;
                    hitInfo = new RaycastHit { point = origin + dir * d, normal = n, distance = d, collider = c };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
}
