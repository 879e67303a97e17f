// Stand-in for Unity (UI): the base of the UI components.
namespace UnityEngine.EventSystems {
    /// <summary>A MonoBehaviour that belongs to the UI.</summary>
    public abstract class UIBehaviour : MonoBehaviour { }
}
