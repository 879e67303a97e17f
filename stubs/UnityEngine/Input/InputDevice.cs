// Stand-in for Unity (Input System): a device, the root of its controls.
namespace UnityEngine.InputSystem {
    /// <summary>A keyboard, mouse or gamepad; listed in InputSystem.devices.</summary>
    public abstract class InputDevice : InputControl {
        protected InputDevice(string name) : base(name) { }

        public string displayName => name;
    }
}
