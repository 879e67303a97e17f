// Stand-in for Unity (Input System): an action read from its bindings' controls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
    /// <summary>What an action reports: a value, or a button's presses.</summary>
    public enum InputActionType { Value, Button }

    /// <summary>
    /// An action bound to control paths such as <c>&lt;Keyboard&gt;/w</c> or <c>&lt;Gamepad&gt;/rightStick/y</c>,
    /// resolved against the connected devices at each read; the "2DVector" and "1DAxis" composites
    /// combine their parts' buttons. The binding actuated most wins.
    /// </summary>
    public class InputAction {
        readonly List<CompositeSyntax> bindings = new List<CompositeSyntax>();
        bool enabled;

        /// <summary>The name and type only label the action here: every read works the same way.</summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null) {
            if (binding != null) AddBinding(binding);
        }

        public void AddBinding(string path) => AddCompositeBinding(null).With("", path);

        public CompositeSyntax AddCompositeBinding(string composite) {
            var c = new CompositeSyntax(composite);
            bindings.Add(c);
            return c;
        }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public TValue ReadValue<TValue>() where TValue : struct {
            var best = Vector2.zero;
            if (enabled)
                foreach (var b in bindings) {
                    var v = b.Value();
                    if (v.sqrMagnitude > best.sqrMagnitude) best = v;
                }
            return typeof(TValue) == typeof(float) ? (TValue)(object)best.x : (TValue)(object)best;
        }

        public bool IsPressed() => enabled && bindings.Any(b => b.Value().magnitude >= 0.5f);

        public bool WasPressedThisFrame() => enabled && bindings.Any(b => b.Control("") is ButtonControl c && c.wasPressedThisFrame);

        /// <summary>A binding: one path (part ""), or a composite's named parts.</summary>
        public class CompositeSyntax {
            readonly string composite;
            readonly Dictionary<string, string> parts = new Dictionary<string, string>();

            internal CompositeSyntax(string composite) { this.composite = composite; }

            public CompositeSyntax With(string part, string path) {
                parts[part] = path;
                return this;
            }

            /// <summary>The control a part's path names on a connected device, or null.</summary>
            internal InputControl Control(string part) {
                if (!parts.TryGetValue(part, out var path)) return null;
                int close = path.IndexOf('>');
                string layout = path.Substring(1, close - 1);
                var device = InputSystem.devices.FirstOrDefault(d => d.name == layout);
                return device?.TryGetChildControl<InputControl>(path.Substring(close + 2));
            }

            float Part(string part) => Control(part)?.Actuation.x ?? 0f;

            internal Vector2 Value() {
                switch (composite) {
                    case "2DVector": return new Vector2(Part("Right") - Part("Left"), Part("Up") - Part("Down")).normalized;
                    case "1DAxis": return new Vector2(Part("Positive") - Part("Negative"), 0);
                    default: return Control("")?.Actuation ?? Vector2.zero;
                }
            }
        }
    }
}
