// Stand-in for Unity (Input System): a button, pressed at half actuation.
namespace UnityEngine.InputSystem.Controls {
    /// <summary>A button (or trigger); the press state of the previous frame is kept by
    /// StandInUiHooks.BeginFrame.</summary>
    public class ButtonControl : AxisControl {
        internal bool wasDown;

        internal ButtonControl(string name) : base(name) { }

        public bool isPressed => value >= 0.5f;
        public bool wasPressedThisFrame => isPressed && !wasDown;
        public bool wasReleasedThisFrame => !isPressed && wasDown;
    }
}
