using System;
using System.IO;
using System.Text;
using UnityStandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WWFlyers.Tests
{
    /// <summary>A PlayerPrefs file of a test's own, deleted with the test.</summary>
    public sealed class PrefsFile : IDisposable
    {
        public readonly string path = Path.Combine(Path.GetTempPath(), "wwflyers-prefs-" + Guid.NewGuid().ToString("N"));
        public void Dispose() { if (File.Exists(path)) File.Delete(path); }
    }

    /// <summary>
    /// One game booted in-process through the stand-in's hosting API, driven with the
    /// player's console commands; frames are stepped with a fixed dt.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        readonly PrefsFile ownPrefs;

        public TestGame(params string[] args) : this(null, args) { }

        public TestGame(PrefsFile prefs, params string[] args)
        {
            if (prefs == null) prefs = ownPrefs = new PrefsFile();
            Environment.SetEnvironmentVariable("UNITY_STANDIN_PREFS", prefs.path);
            Host.Boot(args, typeof(GameUI).Assembly);
        }

        /// <summary>Runs console commands, one a line, and returns what they print.</summary>
        public string Run(string script)
        {
            var output = new StringBuilder();
            foreach (string line in script.Split('\n'))
            {
                if (line.Trim().Length == 0) continue;
                string printed = Commands.Run(line.Trim());
                if (printed != null) output.AppendLine(printed);
            }
            return output.ToString();
        }

        public string Screen() => Commands.Screen();

        public void Dispose()
        {
            Host.Shutdown();
            ownPrefs?.Dispose();
        }
    }
}
