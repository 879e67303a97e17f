// Stand-in for Unity (UI): a drop shadow behind a graphic.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    /// <summary>A copy of the graphic in effectColor, offset by effectDistance.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Shadow : UIBehaviour {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
    }
}
