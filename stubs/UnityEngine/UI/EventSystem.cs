// Stand-in for Unity (UI): the selected UI object and the pointer test.
using UnityEngine.InputSystem;
using UnityStandIn;

namespace UnityEngine.EventSystems {
    /// <summary>Tracks the selected object; the last one enabled is current.</summary>
    public class EventSystem : UIBehaviour {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>True while the mouse is over a raycast-target graphic of a visible canvas that has a GraphicRaycaster.</summary>
        public bool IsPointerOverGameObject() => UiTree.HitAt(Mouse.current.position.ReadValue());

        void OnEnable() => current = this;

        void OnDisable() {
            if (current == this) current = null;
        }
    }
}
