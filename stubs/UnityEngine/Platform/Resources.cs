// Stand-in for Unity (UnityEngine): Resources, assets loaded by name from the Resources folder beside the player.
using System;
using System.IO;

namespace UnityEngine {
    /// <summary>Loads text assets from Resources/&lt;path&gt;.txt, .json or .bytes in the output folder; nothing else exists.</summary>
    public static class Resources {
        public static T Load<T>(string path) where T : Object {
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (var ext in new[] { ".txt", ".json", ".bytes" }) {
                var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                if (File.Exists(file)) return (T)(Object)new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }
}
