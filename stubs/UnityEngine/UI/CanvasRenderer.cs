// Stand-in for Unity (UI): the per-object UI renderer, a placeholder here.
namespace UnityEngine {
    /// <summary>Nothing is rendered; the component exists so objects can be made with it.</summary>
    public class CanvasRenderer : Component { }
}
