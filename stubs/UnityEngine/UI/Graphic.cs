// Stand-in for Unity (UI): a drawable UI element.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    /// <summary>A coloured element on a canvas; a raycastTarget one counts as under the pointer.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }
}
