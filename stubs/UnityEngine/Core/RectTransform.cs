// Stand-in for Unity (UnityEngine): RectTransform, the layout rectangle of a UI element.
namespace UnityEngine {
    /// <summary>A Transform with anchors, pivot and size, laid out inside its parent's rectangle.</summary>
    public sealed class RectTransform : Transform {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100, 100);

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set {
                var shift = value - offsetMin;
                sizeDelta -= shift;
                anchoredPosition += Vector2.Scale(shift, Vector2.one - pivot);
            }
        }
        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set {
                var shift = value - offsetMax;
                sizeDelta += shift;
                anchoredPosition += Vector2.Scale(shift, pivot);
            }
        }
    }
}
