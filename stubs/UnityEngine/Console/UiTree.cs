// Stand-in for Unity (UI): the visible UI in draw order, with each element's screen rectangle.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandIn {
    /// <summary>Walks the enabled canvases by sortingOrder (then creation order), each depth first,
    /// leaving out inactive objects and CanvasGroups at alpha 0.</summary>
    internal static class UiTree {
        /// <summary>One visible object: its rectangle in screen pixels, and whether the groups above
        /// it let it be used and hit by the pointer.</summary>
        internal struct Node {
            public GameObject go;
            public Rect rect;
            public bool interactable, raycast;
        }

        internal static List<Node> Visible() {
            var list = new List<Node>();
            foreach (var c in Canvas.all.Where(c => c.isActiveAndEnabled).OrderBy(c => c.sortingOrder)) {
                var scaler = c.GetComponent<CanvasScaler>();
                float s = scaler != null ? scaler.Scale : 1f;
                var ray = c.GetComponent<GraphicRaycaster>();
                Walk(c.transform, new Rect(0, 0, Screen.width / s, Screen.height / s), s, true, ray != null && ray.enabled, list);
            }
            return list;
        }

        static void Walk(Transform t, Rect parent, float scale, bool interactable, bool raycast, List<Node> list) {
            var go = t.gameObject;
            if (!go.activeSelf) return;
            var r = t is RectTransform rt && go.GetComponent<Canvas>() == null ? Place(rt, parent) : parent;
            var group = go.GetComponent<CanvasGroup>();
            if (group != null && group.enabled) {
                if (group.alpha <= 0f) return;
                interactable &= group.interactable;
                raycast &= group.blocksRaycasts;
            }
            list.Add(new Node { go = go, rect = new Rect(r.x * scale, r.y * scale, r.width * scale, r.height * scale), interactable = interactable, raycast = raycast });
            for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), r, scale, interactable, raycast, list);
        }

        /// <summary>A child's rectangle from its anchors and offsets inside the parent's.</summary>
        static Rect Place(RectTransform rt, Rect p) {
            var min = p.min + Vector2.Scale(p.size, rt.anchorMin) + rt.offsetMin;
            var max = p.min + Vector2.Scale(p.size, rt.anchorMax) + rt.offsetMax;
            return new Rect(min, max - min);
        }

        /// <summary>True when a raycast-target graphic covers the point (screen pixels).</summary>
        internal static bool HitAt(Vector2 point) => Visible().Any(n => n.raycast && n.rect.Contains(point)
            && n.go.GetComponent<Graphic>() is { } g && g.enabled && g.raycastTarget);
    }
}
