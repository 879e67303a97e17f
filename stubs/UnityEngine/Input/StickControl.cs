// Stand-in for Unity (Input System): a thumbstick.
namespace UnityEngine.InputSystem.Controls {
    /// <summary>A stick, read as a vector in -1..1.</summary>
    public class StickControl : Vector2Control {
        internal StickControl(string name) : base(name) { }
    }
}
