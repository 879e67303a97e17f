// Stand-in for Unity (UnityEngine): Shader, a named shader (data only).
namespace UnityEngine {
    /// <summary>A shader known by name.</summary>
    public sealed class Shader : Object {
        public static Shader Find(string name) => new Shader { name = name };
    }
}
