// Stand-in for Unity (UI): clips children to the rectangle.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    /// <summary>Clips its children's drawing to its rectangle (nothing is drawn headless).</summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour { }
}
