// Stand-in for Unity (UI): lets the pointer hit a canvas's graphics.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    /// <summary>A canvas without one never counts as under the pointer.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
