// Stand-in for Unity (UnityEngine): YieldInstruction, the base of what a coroutine may yield.
namespace UnityEngine {
    /// <summary>Base of coroutine wait instructions.</summary>
    public class YieldInstruction { }
}
