using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace WWFlyers.Tests
{
    /// <summary>
    /// The player executable run as a process of its own (real time, its own PlayerPrefs file),
    /// driven through its console and read through its output.
    /// </summary>
    public sealed class PlayerProcess : IDisposable
    {
        readonly Process process;
        readonly PrefsFile prefs = new PrefsFile();
        readonly StringBuilder output = new StringBuilder();

        /// <summary>Starts `dotnet WWFlyers.dll args` in workDir (the tests' folder when null).</summary>
        public PlayerProcess(string workDir, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = workDir ?? AppContext.BaseDirectory,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WWFlyers.dll"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            psi.Environment["UNITY_STANDIN_PREFS"] = prefs.path;
            process = Process.Start(psi);
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Everything it has printed so far.</summary>
        public string Output { get { lock (output) return output.ToString(); } }

        public void Send(string commands)
        {
            foreach (string line in commands.Split('\n')) process.StandardInput.WriteLine(line.Trim());
            process.StandardInput.Flush();
        }

        /// <summary>Waits until the output holds text; false when it has not within the time.</summary>
        public bool WaitForOutput(string text, float seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>Its screen, asked for again and again until it shows text (absent: no longer shows it) or the time is up.</summary>
        public string ScreenWith(string text, float seconds = 15f, bool absent = false)
        {
            var watch = Stopwatch.StartNew();
            string screen;
            do screen = Screen(); while (screen.Contains(text) == absent && watch.Elapsed.TotalSeconds < seconds);
            return screen;
        }

        /// <summary>The next `screen` block it prints.</summary>
        public string Screen()
        {
            int start = Output.Length;
            Send("screen");
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < 10)
            {
                string all = Output;
                int end = all.IndexOf("--- end ---", start, StringComparison.Ordinal);
                int begin = end < 0 ? -1 : all.LastIndexOf("--- screen", end, StringComparison.Ordinal);
                if (begin >= start) return all.Substring(begin, end - begin);
                Thread.Sleep(100);
            }
            return "";
        }

        public void Dispose()
        {
            try
            {
                Send("quit");
                if (!process.WaitForExit(5000)) process.Kill(true);
            }
            catch (Exception) { }    // already gone
            process.Dispose();
            prefs.Dispose();
        }
    }
}
