// Stand-in for Unity (UnityEngine): PlayerPrefs, saved settings in a text file written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
    /// <summary>
    /// Typed key/value settings in the file named by UNITY_STANDIN_PREFS, else ~/.config/WWFlyers/prefs:
    /// one "type key value" line per key, tab-separated, escaped; rewritten on every set so nothing is lost.
    /// </summary>
    public static class PlayerPrefs {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string path;

        /// <summary>
        /// Unity loads saved settings by itself. Here nothing is read until Open runs; before that,
        /// every get returns its default, and a set fails because the path is null.
        /// </summary>
        internal static void Open() {
            values.Clear();
            path = Environment.GetEnvironmentVariable("UNITY_STANDIN_PREFS");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "WWFlyers", "prefs");
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path)) {
                var part = line.Split('\t');
                if (part.Length != 3) continue;
                string key = Unescape(part[1]), v = Unescape(part[2]);
                values[key] = part[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                    : part[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        /// <summary>Every set is already on disk.</summary>
        public static void Save() { }

        /// <summary>
        /// Unity keeps changes in memory until Save or quit. Each set here writes the whole file
        /// straight away.
        /// </summary>
        static void Set(string key, object value) {
            values[key] = value;
            var text = new StringBuilder();
            foreach (var pair in values) {
                string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                text.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t')
                    .Append(Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture))).Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s) {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++) {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }
    }
}
