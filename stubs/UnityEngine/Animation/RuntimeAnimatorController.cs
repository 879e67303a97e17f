// Stand-in for Unity (UnityEngine): RuntimeAnimatorController, an animation graph asset (none exist here).
namespace UnityEngine {
    /// <summary>An animation state graph asset.</summary>
    public class RuntimeAnimatorController : Object { }
}
