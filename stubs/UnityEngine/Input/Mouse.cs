// Stand-in for Unity (Input System): the mouse.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
    /// <summary>Position in screen pixels, per-frame delta and scroll, three buttons.</summary>
    public class Mouse : InputDevice {
        public static Mouse current { get; internal set; }

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }

        internal Mouse() : base("Mouse") {
            position = Add(new Vector2Control("position"));
            delta = Add(new Vector2Control("delta"));
            scroll = Add(new Vector2Control("scroll"));
            leftButton = Add(new ButtonControl("leftButton"));
            rightButton = Add(new ButtonControl("rightButton"));
            // middleButton exists only as a control here, but Unity's Mouse also has a
            // middleButton property.
            Add(new ButtonControl("middleButton"));
            position.x.value = Screen.width / 2f;
            position.y.value = Screen.height / 2f;
        }
    }
}
