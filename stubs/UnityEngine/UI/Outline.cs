// Stand-in for Unity (UI): an outline around a graphic.
namespace UnityEngine.UI {
    /// <summary>A shadow drawn on all four sides.</summary>
    public class Outline : Shadow { }
}
