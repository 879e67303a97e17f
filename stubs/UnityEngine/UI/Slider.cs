// Stand-in for Unity (UI): a slider over a value range.
using UnityEngine.Events;

namespace UnityEngine.UI {
    /// <summary>A value kept within minValue..maxValue; changing it calls onValueChanged.</summary>
    public class Slider : Selectable {
        float current;

        public float minValue;
        public float maxValue = 1f;
        public RectTransform fillRect;
        public RectTransform handleRect;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value {
            get => current;
            set {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetValueWithoutNotify(float input) => current = Mathf.Clamp(input, minValue, maxValue);
    }
}
