/*
 * Turns the text of server.cfg into a ServerConfig. Load falls back to a default instance when the
 * file is absent. Parse starts from the field defaults and overwrites a field for each accepted
 * line. A HashSet of accepted keys links the line loop to the closing check, which warns once for
 * each of the four keys never accepted, so a present but invalid setting is warned about twice.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace WWFlyers.Net
{
    /// <summary>
    /// The dedicated server's settings, read from server.cfg: `key = value` lines, `#` starts a
    /// comment. A missing or bad setting keeps its default and says so in the log.
    /// </summary>
    public class ServerConfig
    {
        public const string FileName = "server.cfg";

        /// <summary>Seats per side; bots fill the ones no human takes.</summary>
        public int teamSize = 6;
        public float matchMinutes = 10f;
        public int scoreLimit = 4000;
        public bool friendlyFire;

        /// <summary>Reads the file; a missing file gives the defaults.</summary>
        public static ServerConfig Load(string path)
        {
            if (File.Exists(path)) return Parse(File.ReadAllText(path));
            Debug.LogWarning(FileName + " not found at " + path + ": using the defaults");
            return new ServerConfig();
        }

        public static ServerConfig Parse(string text)
        {
            var cfg = new ServerConfig();
            var set = new HashSet<string>();
            // Splitting on '\n' alone leaves a trailing '\r' on Windows line endings; the Trim
            // calls below remove it.
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                if (line.Trim().Length == 0) continue;
                int eq = line.IndexOf('=');
                // Only a key that comes before '=' is lowercased, so "Team_Size = 6" is accepted.
                // A line without '=' is always rejected, because its empty value passes none of
                // the cases.
                string key = eq < 0 ? line.Trim() : line.Substring(0, eq).Trim().ToLowerInvariant();
                string v = eq < 0 ? "" : line.Substring(eq + 1).Trim().ToLowerInvariant();
                bool ok = false;
                switch (key)
                {
                    case "team_size":
                        ok = int.TryParse(v, out int n) && n > 0;
                        if (ok) cfg.teamSize = n;
                        break;
                    case "match_minutes":
                        // Invariant culture reads "2.5" as two and a half minutes whatever the
                        // machine's locale. Zero or negative values fail and the default stays.
                        ok = float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float m) && m > 0f;
                        if (ok) cfg.matchMinutes = m;
                        break;
                    case "score_limit":
                        ok = int.TryParse(v, out int s) && s > 0;
                        if (ok) cfg.scoreLimit = s;
                        break;
                    case "friendly_fire":
                        // The value was lowercased, so "ON" and "Off" are accepted too.
                        ok = v == "on" || v == "off";
                        if (ok) cfg.friendlyFire = v == "on";
                        break;
                }
                // A repeated key is accepted each time it is valid, so its last valid line wins.
                if (ok) set.Add(key);
                else Debug.LogWarning(FileName + " line " + (i + 1) + ": cannot use \"" + lines[i].Trim() + "\", ignored");
            }
            foreach (string k in new[] { "team_size", "match_minutes", "score_limit", "friendly_fire" })
                if (!set.Contains(k)) Debug.LogWarning(FileName + ": no " + k + ", using the default");
            return cfg;
        }
    }
}
