// Stand-in for Unity (Input System): a gamepad, present once the console's `pad` plugs one in.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
    /// <summary>Sticks, triggers, shoulders, face buttons, D-pad and Start, under Unity's control names.</summary>
    public class Gamepad : InputDevice {
        /// <summary>
        /// Set by AddGamepad and cleared by Reset, whereas Unity also switches it to the gamepad
        /// last used.
        /// </summary>
        public static Gamepad current { get; internal set; }

        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public DpadControl dpad { get; }
        public ButtonControl leftTrigger { get; }
        public ButtonControl rightTrigger { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl leftStickButton { get; }
        public ButtonControl startButton { get; }

        internal Gamepad() : base("Gamepad") {
            leftStick = Add(new StickControl("leftStick"));
            rightStick = Add(new StickControl("rightStick"));
            dpad = Add(new DpadControl("dpad"));
            leftTrigger = Add(new ButtonControl("leftTrigger"));
            rightTrigger = Add(new ButtonControl("rightTrigger"));
            leftShoulder = Add(new ButtonControl("leftShoulder"));
            rightShoulder = Add(new ButtonControl("rightShoulder"));
            buttonSouth = Add(new ButtonControl("buttonSouth"));
            buttonEast = Add(new ButtonControl("buttonEast"));
            // buttonWest exists only as a control here, but Unity's Gamepad also has a buttonWest
            // property.
            Add(new ButtonControl("buttonWest"));
            buttonNorth = Add(new ButtonControl("buttonNorth"));
            leftStickButton = Add(new ButtonControl("leftStickPress"));
            startButton = Add(new ButtonControl("start"));
        }
    }
}
