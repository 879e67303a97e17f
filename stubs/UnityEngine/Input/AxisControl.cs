// Stand-in for Unity (Input System): a one-axis control.
namespace UnityEngine.InputSystem.Controls {
    /// <summary>A float control; the console's inputs set its value (StandInUiHooks.Hold).</summary>
    public class AxisControl : InputControl<float> {
        internal float value;

        internal AxisControl(string name) : base(name) { }

        public override float ReadValue() => value;

        internal override Vector2 Actuation => new Vector2(value, 0);
    }
}
