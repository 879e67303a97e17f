// Stand-in for Unity (Input System): a control, one named node in a device's tree.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem {
    /// <summary>A named control; its children are found by path ("rightStick/y").</summary>
    public abstract class InputControl {
        readonly Dictionary<string, InputControl> children = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public string name { get; }

        protected InputControl(string name) { this.name = name; }

        internal IEnumerable<InputControl> Children => children.Values;

        /// <summary>The value as a vector (a one-axis control in x), for actions to compare and read.</summary>
        internal virtual Vector2 Actuation => Vector2.zero;

        protected T Add<T>(T child) where T : InputControl {
            children[child.name] = child;
            return child;
        }

        public TControl TryGetChildControl<TControl>(string path) where TControl : InputControl {
            InputControl c = this;
            foreach (var part in path.Split('/'))
                if (!c.children.TryGetValue(part, out c)) return null;
            return c as TControl;
        }
    }

    /// <summary>A control that reads as a value of type TValue.</summary>
    public abstract class InputControl<TValue> : InputControl where TValue : struct {
        protected InputControl(string name) : base(name) { }

        public abstract TValue ReadValue();
    }
}
