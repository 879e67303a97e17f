// Stand-in for Unity (UnityEngine): JsonUtility, JSON to objects by their public fields.
using System.Text.Json;

namespace UnityEngine {
    /// <summary>Fills a new object's fields from JSON.</summary>
    public static class JsonUtility {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}
