// Stand-in for Unity (Input System): one key of the keyboard.
namespace UnityEngine.InputSystem.Controls {
    /// <summary>A keyboard key, named as its Key value.</summary>
    public class KeyControl : ButtonControl {
        internal KeyControl(Key key) : base(key.ToString()) { }
    }
}
