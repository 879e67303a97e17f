// Stand-in for Unity (Input System): a D-pad of four buttons.
namespace UnityEngine.InputSystem.Controls {
    /// <summary>Four buttons read together as a vector (right and up positive).</summary>
    public class DpadControl : Vector2Control {
        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        internal DpadControl(string name) : base(name) {
            up = Add(new ButtonControl("up"));
            down = Add(new ButtonControl("down"));
            left = Add(new ButtonControl("left"));
            right = Add(new ButtonControl("right"));
        }

        public override Vector2 ReadValue() => new Vector2(right.value - left.value, up.value - down.value);
    }
}
