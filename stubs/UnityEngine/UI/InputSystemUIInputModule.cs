// Stand-in for Unity (Input System UI): the module that feeds keyboard and gamepad input to the UI.
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using UnityStandIn;

namespace UnityEngine.InputSystem.UI {
    /// <summary>Enter or the pad's south button presses the selected button; the arrow keys, the
    /// D-pad or a push of the left stick move the selection to the nearest usable button that way.
    /// The console's click, fill and slide act on the UI directly.</summary>
    public class InputSystemUIInputModule : UIBehaviour {
        bool stickPushed;

        void Update() {
            var es = EventSystem.current;
            var selected = es != null ? es.currentSelectedGameObject : null;
            if (selected == null || !selected.activeInHierarchy) return;
            var kb = Keyboard.current;
            var pad = Gamepad.current;
            if ((kb.enterKey.wasPressedThisFrame || pad != null && pad.buttonSouth.wasPressedThisFrame)
                && selected.TryGetComponent(out Button pressed) && pressed.interactable) {
                pressed.onClick.Invoke();
                return;
            }
            var move = new Vector2(Step(kb.rightArrowKey, kb.leftArrowKey), Step(kb.upArrowKey, kb.downArrowKey));
            if (pad != null) {
                move += new Vector2(Step(pad.dpad.right, pad.dpad.left), Step(pad.dpad.up, pad.dpad.down));
                var stick = pad.leftStick.ReadValue();
                bool pushed = stick.magnitude > 0.5f;
                if (pushed && !stickPushed) move += stick;
                stickPushed = pushed;
            }
            if (move != Vector2.zero) Navigate(es, selected, move.normalized);
        }

        static float Step(ButtonControl plus, ButtonControl minus) =>
            (plus.wasPressedThisFrame ? 1f : 0f) - (minus.wasPressedThisFrame ? 1f : 0f);

        /// <summary>Selects the usable button whose centre lies nearest that way, off-axis distance counting double.</summary>
        static void Navigate(EventSystem es, GameObject selected, Vector2 dir) {
            var nodes = UiTree.Visible();
            var from = nodes.Find(n => n.go == selected);
            if (from.go == null) return;
            GameObject best = null;
            float bestScore = float.MaxValue;
            foreach (var n in nodes) {
                if (n.go == selected || !n.interactable || !n.go.TryGetComponent(out Button b) || !b.interactable || !b.enabled) continue;
                var d = n.rect.min + n.rect.size * 0.5f - (from.rect.min + from.rect.size * 0.5f);
                float along = d.x * dir.x + d.y * dir.y;
                if (along <= 0f) continue;
                float score = along + 2f * (d - dir * along).magnitude;
                if (score < bestScore) { bestScore = score; best = n.go; }
            }
            if (best != null) es.SetSelectedGameObject(best);
        }
    }
}
