// Stand-in for Unity (Input System and IMGUI): the per-frame input state the console drives.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityStandIn {
    /// <summary>Input the console has queued (held controls, typed text) and the engine's frame hooks.</summary>
    internal static class StandInUiHooks {
        /// <summary>A control held at a value; released once it has been held for its seconds (0: one frame).</summary>
        sealed class Hold {
            public AxisControl control;
            public float value, left;
            public bool applied;
        }

        static readonly List<Hold> holds = new List<Hold>();
        static readonly Queue<char> typed = new Queue<char>();

        /// <summary>Holds a control at value from the next frame, for seconds (0: one frame).</summary>
        internal static void Press(AxisControl control, float value, float seconds) =>
            holds.Add(new Hold { control = control, value = value, left = seconds });

        /// <summary>Sends the characters as text input on the next frame.</summary>
        internal static void Type(string text) {
            foreach (char c in text) typed.Enqueue(c);
        }

        /// <summary>Remembers each button's state, ends and starts holds, moves the mouse by its delta
        /// and sends the typed text.</summary>
        internal static void BeginFrame() {
            foreach (var d in InputSystem.devices) Remember(d);
            foreach (var h in holds.ToArray()) {
                if (!h.applied) continue;
                h.left -= Time.unscaledDeltaTime;
                if (h.left > 1e-4f) continue;
                h.control.value = 0f;
                holds.Remove(h);
            }
            foreach (var h in holds) {
                h.control.value = h.value;
                h.applied = true;
            }
            var m = Mouse.current;
            m.position.x.value = Mathf.Clamp(m.position.x.value + m.delta.x.value, 0f, Screen.width);
            m.position.y.value = Mathf.Clamp(m.position.y.value + m.delta.y.value, 0f, Screen.height);
            while (typed.Count > 0) Keyboard.current.SendText(typed.Dequeue());
        }

        static void Remember(InputControl c) {
            if (c is ButtonControl b) b.wasDown = b.isPressed;
            foreach (var child in c.Children) Remember(child);
        }

        /// <summary>Forgets the IMGUI texts of the previous frame.</summary>
        internal static void BeginGui() => GUI.drawn.Clear();

        /// <summary>Fresh devices, no queued input, no canvases, nothing drawn.</summary>
        internal static void Reset() {
            holds.Clear();
            typed.Clear();
            InputSystem.Reset();
            Canvas.all.Clear();
            GUI.drawn.Clear();
        }
    }
}
