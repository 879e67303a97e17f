// Stand-in for Unity (Input System): a two-axis control (mouse delta, stick).
namespace UnityEngine.InputSystem.Controls {
    /// <summary>Two axes, x and y.</summary>
    public class Vector2Control : InputControl<Vector2> {
        public AxisControl x { get; }
        public AxisControl y { get; }

        internal Vector2Control(string name) : base(name) {
            x = Add(new AxisControl("x"));
            y = Add(new AxisControl("y"));
        }

        public override Vector2 ReadValue() => new Vector2(x.value, y.value);

        internal override Vector2 Actuation => ReadValue();
    }
}
