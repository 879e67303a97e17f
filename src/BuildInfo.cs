using UnityEngine;

namespace WWFlyers
{
    /// <summary>Build version plus the timestamp stamped at build time, so it's always
    /// obvious whether the player is running the latest build.</summary>
    public static class BuildInfo
    {
        public static string Text()
        {
            string bare = "v" + Application.version;
            TextAsset stamp = Resources.Load<TextAsset>("BuildStamp");
            // Without a stamp the text falls back to just the version, e.g. "v1.2".
            if (stamp == null || string.IsNullOrEmpty(stamp.text)) return bare;
            string[] p = stamp.text.Split('|');
            // The stamp is "version|time"; it is shown only if its version equals the running one,
            // so an old stamp never labels a new build.
            if (p.Length < 2 || p[0].Trim() != Application.version) return bare;
            return bare + "  -  built " + p[1].Trim();
        }
    }
}
