// Stand-in for Unity (Input System): the device list and its change event.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem {
    /// <summary>How a device changed.</summary>
    public enum InputDeviceChange { Added }

    /// <summary>The connected devices: a keyboard and a mouse, and a gamepad once plugged in.</summary>
    public static class InputSystem {
        static readonly List<InputDevice> all = new List<InputDevice>();

        public static IReadOnlyList<InputDevice> devices => all;

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        /// <summary>Drops every device and listener, then connects a fresh keyboard and mouse.</summary>
        internal static void Reset() {
            onDeviceChange = null;
            all.Clear();
            Gamepad.current = null;
            all.Add(Keyboard.current = new Keyboard());
            all.Add(Mouse.current = new Mouse());
        }

        /// <summary>Plugs in a gamepad and tells the listeners.</summary>
        internal static void AddGamepad() {
            all.Add(Gamepad.current = new Gamepad());
            onDeviceChange?.Invoke(Gamepad.current, InputDeviceChange.Added);
        }
    }
}
