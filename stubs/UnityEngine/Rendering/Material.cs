// Stand-in for Unity (UnityEngine): Material, a shader and its colour settings (data only).
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>A shader with named colour and float properties.</summary>
    public class Material : Object {
        public Shader shader;
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) {
            name = source.name;
            shader = source.shader;
            properties = new Dictionary<string, object>(source.properties);
        }

        /// <summary>The main colour, "_Color".</summary>
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        Color GetColor(string property) => properties.TryGetValue(property, out var v) ? (Color)v : Color.white;
        /// <summary>Whether the shader has the property: every shader has _Color and _MainTex; Standard adds _Glossiness and _Metallic.</summary>
        public bool HasProperty(string property) => properties.ContainsKey(property) || property == "_Color" || property == "_MainTex"
            || shader != null && shader.name == "Standard" && (property == "_Glossiness" || property == "_Metallic");
        public void SetColor(string property, Color value) => properties[property] = value;
        public void SetFloat(string property, float value) => properties[property] = value;
    }
}
