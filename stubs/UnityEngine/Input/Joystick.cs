// Stand-in for Unity (Input System): a generic joystick; none is ever connected here.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
    /// <summary>A joystick's shape; the console only plugs in gamepads, so current stays null.</summary>
    public class Joystick : InputDevice {
        public static Joystick current => null;

        public StickControl stick { get; }
        public ButtonControl trigger { get; }

        Joystick() : base("Joystick") { }
    }
}
