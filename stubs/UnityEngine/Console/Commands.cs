// Stand-in for the Unity player's console: the commands the player reads from standard input, and the screen print.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace UnityStandIn {
    /// <summary>Runs one console command at a time against the live game.</summary>
    public static class Commands {
        /// <summary>A command that cannot run; its message becomes the error line.</summary>
        sealed class CommandError : Exception {
            public CommandError(string message) : base(message) { }
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Regex Tags = new Regex("<noparse>(.*?)</noparse>|</?[a-zA-Z#][^<>]*>", RegexOptions.Singleline);

        /// <summary>Runs one command; returns the screen block, an error line, or null. Inputs let
        /// two frames pass (through wait), so the next command sees their effect; a held input
        /// stays held while the commands after it run.</summary>
        public static string Run(string line, Action<float> wait = null) {
            wait ??= s => { for (int n = Mathf.RoundToInt(s / Host.FixedDt); n > 0; n--) Host.Frame(Host.FixedDt); };
            line = line.Trim();
            int space = line.IndexOf(' ');
            string cmd = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string[] a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try {
                switch (cmd) {
                    case "": case "quit": return null;
                    case "screen": return Screen();
                    case "wait": wait(Number(a, 0)); return null;
                    case "click": Click(rest); break;
                    case "fill": Arg(a, 0); Fill(a); break;
                    case "slide":
                        var slider = Find<Slider>(c => c.name.Contains(Arg(a, 0), StringComparison.OrdinalIgnoreCase), "slider " + rest);
                        slider.value = Number(a, 1);
                        break;
                    case "type": StandInUiHooks.Type(rest); break;
                    case "key": Press(Optional(a, 1), Arg(a, 0).Split('+').Select(k => ((AxisControl)Keyboard.current[KeyNamed(k)], 1f)).ToArray()); break;
                    case "mouse": Press(Optional(a, 2), (Mouse.current.delta.x, Number(a, 0)), (Mouse.current.delta.y, Number(a, 1))); break;
                    case "button": Press(Optional(a, 1), (Control<ButtonControl>(Mouse.current, Arg(a, 0) + "Button"), 1f)); break;
                    case "scroll": Press(0f, (Mouse.current.scroll.y, Number(a, 0))); break;
                    case "pad" when a.Length == 0:
                        // Like a real device, a new pad takes a moment to be seen by whoever looks for one.
                        if (Gamepad.current == null) { InputSystem.AddGamepad(); wait(0.5f); }
                        break;
                    case "pad": Press(Optional(a, 1), (Control<AxisControl>(Pad(), a[0]), 1f)); break;
                    case "stick": Press(Optional(a, 2), (Pad().leftStick.x, Number(a, 0)), (Pad().leftStick.y, Number(a, 1))); break;
                    default: throw new CommandError("unknown command");
                }
            }
            catch (CommandError e) {
                return "error: " + e.Message + ": " + line;
            }
            catch (Exception e) {
                Debug.LogException(e);   // a UI listener's fault is logged and play goes on, as in Unity
            }
            wait(2 * Host.FixedDt);
            return null;

            // Holds every input for the same seconds, once all of them have parsed.
            void Press(float seconds, params (AxisControl control, float value)[] inputs) {
                foreach (var i in inputs) StandInUiHooks.Press(i.control, i.value, seconds);
            }
        }

        /// <summary>The text of every visible UI element in draw order, then the IMGUI texts of the last frame.</summary>
        public static string Screen() {
            var sb = new StringBuilder("--- screen ").Append(Time.unscaledTime.ToString("0.0", Inv)).Append(" ---\n");
            var told = new HashSet<TMP_Text>();
            foreach (var n in UiTree.Visible()) {
                string text;
                if (n.go.GetComponent<Button>() is { } b) {
                    var label = b.GetComponentInChildren<TMP_Text>();
                    told.Add(label);
                    text = Plain(label);
                    if (text.Length > 0) text = "[" + text + "]" + (Usable(n, b) ? "" : " (disabled)");
                }
                else if (n.go.GetComponent<TMP_InputField>() is { } f) {
                    told.Add(f.textComponent);
                    told.Add(f.placeholder as TMP_Text);
                    text = "<" + Plain(f.placeholder as TMP_Text) + ": " + f.text + ">";
                }
                else if (n.go.GetComponent<Slider>() is { } s) text = "<" + n.go.name + ": " + s.value.ToString("0.00", Inv) + ">";
                else if (n.go.GetComponent<TMP_Text>() is { } t && t.enabled && !told.Contains(t)) text = Plain(t);
                else continue;
                if (text.Length > 0) sb.Append(text).Append('\n');
            }
            foreach (var s in GUI.drawn)
                if (!string.IsNullOrWhiteSpace(s)) sb.Append(s).Append('\n');
            return sb.Append("--- end ---").ToString();
        }

        /// <summary>Clicks the first usable button whose label contains the text, selecting it as a click does.</summary>
        static void Click(string label) {
            var b = Find<Button>(c => Plain(c.GetComponentInChildren<TMP_Text>()).Contains(label, StringComparison.OrdinalIgnoreCase), "button " + label);
            EventSystem.current?.SetSelectedGameObject(b.gameObject);
            b.onClick.Invoke();
        }

        /// <summary>Replaces the text of the field whose placeholder contains the most leading words
        /// ("fill Pilot name Hosty"); the words after them are the text.</summary>
        static void Fill(string[] a) {
            for (int n = a.Length - 1; ; n--) {
                string placeholder = string.Join(" ", a.Take(Math.Max(n, 1)));
                try {
                    Find<TMP_InputField>(c => Plain(c.placeholder as TMP_Text).Contains(placeholder, StringComparison.OrdinalIgnoreCase), "field " + placeholder)
                        .text = string.Join(" ", a.Skip(Math.Max(n, 1)));
                    return;
                }
                catch (CommandError) when (n > 1) { }
            }
        }

        /// <summary>The first visible, usable control of type T that matches.</summary>
        static T Find<T>(Func<T, bool> match, string what) where T : Selectable {
            foreach (var n in UiTree.Visible())
                if (n.go.GetComponent<T>() is { } c && Usable(n, c) && match(c)) return c;
            throw new CommandError("no visible " + what);
        }

        static bool Usable(UiTree.Node n, Selectable s) => n.interactable && s.enabled && s.interactable;

        /// <summary>A text as shown: rich-text tags removed, trimmed; "" for none.</summary>
        static string Plain(TMP_Text t) => t == null ? "" : (t.richText ? Untagged(t.text) : t.text).Trim();

        /// <summary>The text without its rich-text tags; what noparse encloses is kept as written, and a
        /// horizontal position (a column) becomes a gap.</summary>
        internal static string Untagged(string text) =>
            Tags.Replace(text, m => m.Value.StartsWith("<pos=") ? "  " : m.Groups[1].Value);

        static Gamepad Pad() => Gamepad.current ?? throw new CommandError("no gamepad (plug one in with `pad`)");

        static T Control<T>(InputControl device, string path) where T : InputControl =>
            device.TryGetChildControl<T>(path) ?? throw new CommandError("no control " + path);

        static Key KeyNamed(string name) =>
            Enum.GetNames(typeof(Key)).FirstOrDefault(k => k != "None" && k.Equals(name, StringComparison.OrdinalIgnoreCase)) is { } k
                ? Enum.Parse<Key>(k) : throw new CommandError("no key " + name);

        static string Arg(string[] a, int i) => i < a.Length ? a[i] : throw new CommandError("missing argument");

        static float Number(string[] a, int i) =>
            float.TryParse(Arg(a, i), NumberStyles.Float, Inv, out float v) ? v : throw new CommandError("not a number: " + a[i]);

        static float Optional(string[] a, int i) => i < a.Length ? Number(a, i) : 0f;
    }
}
