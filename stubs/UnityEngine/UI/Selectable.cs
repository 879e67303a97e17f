// Stand-in for Unity (UI): the base of the clickable and draggable controls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    /// <summary>A control the player can use while interactable.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour {
        /// <summary>How the control shows its state.</summary>
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable = true;
        public Graphic targetGraphic;
        public Transition transition = Transition.ColorTint;
    }
}
