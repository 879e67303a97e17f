// Stand-in for Unity (TextMeshPro): a one-line text entry field.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {
    /// <summary>Editable text shown in textComponent, with a placeholder while empty; focused while selected.
    /// The console's <c>fill</c> replaces its text.</summary>
    public class TMP_InputField : Selectable {
        string current = "";

        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;

        public string text {
            get => current;
            set {
                current = value ?? "";
                if (textComponent != null) textComponent.text = current;
            }
        }

        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
    }
}
