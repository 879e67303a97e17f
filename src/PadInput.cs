using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace WWFlyers
{
    // Gamepad reads shared by the places outside the flying controls that need them: the spectate
    // camera, the cannon and the menus. With no gamepad present, a generic joystick is read instead,
    // its controls found by their child names.
    public static class PadInput
    {
        public static bool Present
        {
            // True with either device, so callers may read controls even when no Gamepad is
            // connected.
            get { return Gamepad.current != null || Joystick.current != null; }
        }

        /// <summary>The gamepad's left stick, or the joystick's stick, in -1..1.</summary>
        public static Vector2 Stick()
        {
            Gamepad g = Gamepad.current;
            // A gamepad always takes priority over a joystick, in this method and in every read
            // below.
            if (g != null) return g.leftStick.ReadValue();
            Joystick j = Joystick.current;
            return j != null ? j.stick.ReadValue() : Vector2.zero;
        }

        /// <summary>The gamepad's D-pad, or the joystick's hat.</summary>
        public static Vector2 Dpad()
        {
            Gamepad g = Gamepad.current;
            if (g != null) return g.dpad.ReadValue();
            Joystick j = Joystick.current;
            if (j == null) return Vector2.zero;
            // A joystick has no fixed hat property, so the hat is looked up by its child name. A
            // device without one reads as zero.
            InputControl<Vector2> hat = j.TryGetChildControl<InputControl<Vector2>>("hat");
            return hat != null ? hat.ReadValue() : Vector2.zero;
        }

        /// <summary>Fire: right trigger or A on a gamepad, the trigger on a joystick.</summary>
        public static bool FirePressed()
        {
            Gamepad g = Gamepad.current;
            // Either button counts. wasPressedThisFrame is true for one frame only, so holding a
            // button does not fire again.
            if (g != null) return g.rightTrigger.wasPressedThisFrame || g.buttonSouth.wasPressedThisFrame;
            Joystick j = Joystick.current;
            return j != null && j.trigger.wasPressedThisFrame;
        }

        /// <summary>Back: B / circle, and button 4 on a joystick.</summary>
        public static bool BackPressed()
        {
            Gamepad g = Gamepad.current;
            if (g != null) return g.buttonEast.wasPressedThisFrame;
            // The fallback joystick buttons are found by name. A joystick lacking that child never
            // reports a press.
            return Button("button4");
        }

        /// <summary>Binoculars / range finder: the top face button (Y / triangle) on a gamepad,
        /// button 3 on a joystick.</summary>
        public static bool BinocularsPressed()
        {
            Gamepad g = Gamepad.current;
            if (g != null) return g.buttonNorth.wasPressedThisFrame;
            return Button("button3");
        }

        /// <summary>Start on a gamepad, button 10 on a joystick.</summary>
        public static bool StartPressed()
        {
            Gamepad g = Gamepad.current;
            if (g != null) return g.startButton.wasPressedThisFrame;
            return Button("button10");
        }

        static bool Button(string name)
        {
            Joystick j = Joystick.current;
            if (j == null) return false;
            ButtonControl b = j.TryGetChildControl<ButtonControl>(name);
            // A missing control reads as not pressed rather than raising an error, which keeps
            // callers free of null checks.
            return b != null && b.wasPressedThisFrame;
        }
    }
}
