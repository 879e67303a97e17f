// Stand-in for Unity (UnityEngine): Behaviour, a component that can be switched on and off.
using UnityStandIn;

namespace UnityEngine {
    /// <summary>A component with an enabled flag; a MonoBehaviour hears OnEnable/OnDisable when it flips.</summary>
    public class Behaviour : Component {
        bool enabledValue = true;

        public bool enabled {
            get => enabledValue;
            set {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb && mb.awake && gameObject.activeInHierarchy) {
                    if (value) World.Send(mb, MessageKind.OnEnable); else World.Send(mb, MessageKind.OnDisable);
                }
            }
        }
        public bool isActiveAndEnabled => enabledValue && owner != null && gameObject.activeInHierarchy;
    }
}
