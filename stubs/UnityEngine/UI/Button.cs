// Stand-in for Unity (UI): a push button.
using UnityEngine.Events;

namespace UnityEngine.UI {
    /// <summary>Calls onClick when clicked (the console's <c>click</c>).</summary>
    public class Button : Selectable {
        public UnityEvent onClick { get; } = new UnityEvent();
    }
}
