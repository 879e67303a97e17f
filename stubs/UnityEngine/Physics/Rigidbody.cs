// Stand-in for Unity (UnityEngine): Rigidbody; the scripts only remove them, so it holds nothing.
namespace UnityEngine {
    /// <summary>A physics body (unused beyond being found and removed).</summary>
    public sealed class Rigidbody : Component { }
}
