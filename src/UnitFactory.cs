/*
 * Builds a unit as a new root object with the prefab art as its only child. Make strips the art's
 * colliders and rigidbodies, tints its materials for the team, and scales and turns it. It then
 * shifts the art so the bottom centre of its renderer bounds sits on the pivot, and sizes one box
 * collider on the root from the measured bounds. LocalBounds supplies both measurements in root
 * space.
 */
using UnityEngine;

namespace WWFlyers {
    /// Builds tactical unit roots from the kit prefabs, scaled to gameplay proportions.
    public static class UnitFactory {
        static readonly string[] MainMats = { "British Soldier Outfit 1", "German Soldier Outfit 1",
            "British Tank 1", "German Tank 1", "Artillery 2" };
        static readonly string[] DarkMats = { "British Soldier Outfit 2", "German Soldier Outfit 2",
            "British Tank 2", "German Tank 2", "Artillery 1" };
        static readonly string[] HelmetMats = { "British Helmet 1", "German Helmet 2" };

        /// Instantiates the art under a new root, strips its physics, tints it for its team
        /// and fits a box collider to the scaled bounds.
        public static GameObject Make(GameObject prefab, string name, float scale, float yawOffset,
            Vector3 pos, Quaternion rot, Team team = Team.None) {
            var root = new GameObject(name);
            root.transform.SetPositionAndRotation(pos, rot);
            var art = Object.Instantiate(prefab, root.transform);
            // Immediate removal leaves the root's box collider, added below, as the only physics
            // shape.
            foreach (var c in art.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(c);
            foreach (var r in art.GetComponentsInChildren<Rigidbody>()) Object.DestroyImmediate(r);
            if (team != Team.None) TintForTeam(art, team);
            art.transform.localScale = Vector3.one * scale;
            art.transform.localRotation = Quaternion.Euler(0f, yawOffset, 0f);
            // Plant feet on the pivot so positions are ground positions
            art.transform.localPosition = Vector3.zero;
            var b = LocalBounds(art, root.transform);
            // For example, bounds centred at (0.2, 1, 0) with the bottom at -0.5 move the art by
            // (-0.2, 0.5, 0). The footprint centre then sits on the pivot and the lowest point at
            // y 0.
            art.transform.localPosition = new Vector3(-b.center.x, -b.min.y, -b.center.z);
            b = LocalBounds(art, root.transform);
            var col = root.AddComponent<BoxCollider>();
            // Width and depth are reduced to 85 percent, but never below 0.8. Height uses the full
            // bounds.
            col.size = new Vector3(Mathf.Max(0.8f, b.size.x * 0.85f), b.size.y, Mathf.Max(0.8f, b.size.z * 0.85f));
            col.center = b.center;
            return root;
        }

        /// Allies = olive, Axis = gray; dark and helmet shades derive from the main colour.
        static void TintForTeam(GameObject art, Team team) {
            var main = team == Team.Allies ? new Color(0.3f, 0.4f, 0.18f) : new Color(0.42f, 0.43f, 0.45f);
            // For example, the Allies main colour (0.3, 0.4, 0.18) gives a dark shade of (0.204,
            // 0.272, 0.122).
            var dark = new Color(main.r * 0.68f, main.g * 0.68f, main.b * 0.68f);
            var helmet = new Color(main.r * 0.8f, main.g * 0.8f, main.b * 0.8f);
            var wheel = new Color(0.3f, 0.2f, 0.1f);
            bool InList(string mat, string[] list) => System.Array.IndexOf(list, mat) >= 0;

            foreach (var r in art.GetComponentsInChildren<Renderer>()) {
                var mats = r.materials; // per-instance copies, original shared materials untouched
                // Renderers whose names contain Wheel count as wheels, unless the name also
                // contains Angle or Reload.
                bool isWheel = r.name.Contains("Wheel") && !r.name.Contains("Angle") && !r.name.Contains("Reload");
                foreach (var m in mats) {
                    // Material copies carry an " (Instance)" suffix, which is removed before
                    // comparing with the name lists.
                    var n = m.name.Replace(" (Instance)", "");
                    if (m.HasProperty("_Color")) {
                        // The wheel check comes first, so an Artillery 1 wheel gets the brown
                        // wheel colour instead of the dark team shade.
                        if (isWheel && n == "Artillery 1") m.SetColor("_Color", wheel);
                        else if (InList(n, MainMats)) m.SetColor("_Color", main);
                        else if (InList(n, DarkMats)) m.SetColor("_Color", dark);
                        else if (InList(n, HelmetMats)) m.SetColor("_Color", helmet);
                    }
                    if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.08f);
                }
                // Assigning the array back applies the edited copies.
                r.materials = mats;
            }
        }

        /// Bounds of the art's renderers expressed in the root's local space.
        public static Bounds LocalBounds(GameObject art, Transform root) {
            // Stays an empty box at the origin when the art has no renderers.
            var b = new Bounds(Vector3.zero, Vector3.zero);
            bool first = true;
            foreach (var r in art.GetComponentsInChildren<Renderer>()) {
                var wb = r.bounds;
                // All eight corners of each world-space box are mapped into root space, so the
                // result covers the art even when the root is rotated.
                for (int i = 0; i < 8; i++) {
                    var wp = wb.center + Vector3.Scale(wb.extents, new Vector3((i & 1) == 0 ? -1 : 1,
                        (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var lp = root.InverseTransformPoint(wp);
                    if (first) { b = new Bounds(lp, Vector3.zero); first = false; } else b.Encapsulate(lp);
                }
            }
            return b;
        }
    }
}
