// Stand-in for the Unity player: boots the game, runs frames in real time and reads console commands.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace UnityStandIn.Player {
    /// <summary>The WWFlyers executable: about 60 frames a second, one console command per
    /// standard-input line between frames (<c>#</c> starts a comment). It ends on <c>quit</c>,
    /// Application.Quit or SIGINT/SIGTERM, and keeps running after the input ends.</summary>
    public static class Program {
        const float MaxDt = 0.1f;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        static double lastFrame;
        static volatile bool stop;

        public static int Main(string[] args) {
            using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
            using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
            Host.Boot(args, typeof(WWFlyers.GameUI).Assembly);
            new Thread(ReadInput) { IsBackground = true }.Start();
            lastFrame = clock.Elapsed.TotalSeconds;
            while (!Ended) {
                if (lines.TryTake(out var line)) {
                    if (line == "quit") break;
                    var output = Commands.Run(line, RealTimeWait);
                    if (output != null) Console.WriteLine(output);
                }
                else Tick();
            }
            Host.Shutdown();
            return 0;
        }

        static bool Ended => stop || Host.QuitRequested;

        static void Stop(PosixSignalContext context) {
            context.Cancel = true;
            stop = true;
        }

        /// <summary>Queues each command line, without its comment; blank lines are skipped.</summary>
        static void ReadInput() {
            string line;
            while ((line = Console.ReadLine()) != null) {
                int hash = line.IndexOf('#');
                line = (hash < 0 ? line : line.Substring(0, hash)).Trim();
                if (line.Length > 0) lines.Add(line);
            }
        }

        /// <summary>Waits for the next 1/60 s mark, then runs one frame of the real elapsed time.</summary>
        static void Tick() {
            double due = lastFrame + Host.FixedDt, now = clock.Elapsed.TotalSeconds;
            if (now < due) Thread.Sleep(TimeSpan.FromSeconds(due - now));
            now = clock.Elapsed.TotalSeconds;
            Host.Frame(Math.Min((float)(now - lastFrame), MaxDt));
            lastFrame = now;
        }

        /// <summary>Runs real-time frames until s seconds have passed.</summary>
        static void RealTimeWait(float s) {
            double end = clock.Elapsed.TotalSeconds + s;
            while (!Ended && clock.Elapsed.TotalSeconds < end) Tick();
        }
    }
}
