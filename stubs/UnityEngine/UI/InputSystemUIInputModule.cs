// Stand-in for Unity (Input System UI): the module that feeds input to the UI.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI {
    /// <summary>The console's click, fill and slide commands act on the UI directly in its place.</summary>
    public class InputSystemUIInputModule : UIBehaviour { }
}
