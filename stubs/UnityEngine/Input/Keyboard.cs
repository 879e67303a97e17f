// Stand-in for Unity (Input System): the keyboard.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem {
    /// <summary>Every Key as a control named after it, plus text input.</summary>
    public class Keyboard : InputDevice {
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; internal set; }

        /// <summary>Characters typed, one call each (the console's <c>type</c>).</summary>
        public event Action<char> onTextInput;

        internal Keyboard() : base("Keyboard") {
            // Controls take their names from Key.ToString() and are matched without case, so paths
            // such as <Keyboard>/leftShift resolve as in Unity. A digit key is named Digit1 here,
            // where Unity names it 1.
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None) keys[k] = Add(new KeyControl(k));
        }

        public KeyControl this[Key key] => keys[key];

        internal void SendText(char c) => onTextInput?.Invoke(c);

        public KeyControl aKey => keys[Key.A];
        public KeyControl cKey => keys[Key.C];
        public KeyControl dKey => keys[Key.D];
        public KeyControl eKey => keys[Key.E];
        public KeyControl fKey => keys[Key.F];
        public KeyControl hKey => keys[Key.H];
        public KeyControl qKey => keys[Key.Q];
        public KeyControl rKey => keys[Key.R];
        public KeyControl sKey => keys[Key.S];
        public KeyControl vKey => keys[Key.V];
        public KeyControl wKey => keys[Key.W];
        public KeyControl xKey => keys[Key.X];
        public KeyControl zKey => keys[Key.Z];
        public KeyControl f11Key => keys[Key.F11];
        public KeyControl escapeKey => keys[Key.Escape];
        public KeyControl enterKey => keys[Key.Enter];
        public KeyControl spaceKey => keys[Key.Space];
        public KeyControl tabKey => keys[Key.Tab];
        public KeyControl leftShiftKey => keys[Key.LeftShift];
        public KeyControl leftCtrlKey => keys[Key.LeftCtrl];
        public KeyControl leftAltKey => keys[Key.LeftAlt];
        public KeyControl rightAltKey => keys[Key.RightAlt];
        public KeyControl upArrowKey => keys[Key.UpArrow];
        public KeyControl downArrowKey => keys[Key.DownArrow];
        public KeyControl leftArrowKey => keys[Key.LeftArrow];
        public KeyControl rightArrowKey => keys[Key.RightArrow];
        public KeyControl pageUpKey => keys[Key.PageUp];
        public KeyControl pageDownKey => keys[Key.PageDown];
    }
}
