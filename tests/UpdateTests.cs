/*
 * Tests the game's update check against a JSON version file served from a loopback HTTP listener,
 * with the game's download URL redirected there through an environment variable. Both tests set
 * that variable before creating TestGame. Disposing UpdateServer clears the variable and stops the
 * listener. The polling loops advance game time in 0.1 s steps until the expected text or log line
 * appears, capped at 10 s of real time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityStandIn;
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>The update check against an update server on this machine.</summary>
    public class UpdateTests
    {
        /// <summary>Serves one latest.json on 127.0.0.1 and points the update URL at it while alive.</summary>
        sealed class UpdateServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Volatile because the listener task increments it while the test thread reads it.
            /// </summary>
            public volatile int served;

            public UpdateServer(string version)
            {
                // Binding port 0 makes the OS pick a free port, which HttpListener then takes once
                // the probe is stopped.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                string root = "http://127.0.0.1:" + port + "/";
                byte[] json = Encoding.UTF8.GetBytes("{\"version\":\"" + version + "\",\"url\":\"" + root +
                    "wwflyers/setup.exe\",\"notes\":\"Test notes.\"}");
                listener.Prefixes.Add(root);
                listener.Start();
                // Every request gets the same JSON body. Only /wwflyers/latest.json gets status
                // 200 and every other path gets 404, but served counts both.
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        var context = await listener.GetContextAsync();
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/wwflyers/latest.json" ? 200 : 404;
                        await context.Response.OutputStream.WriteAsync(json);
                        context.Response.Close();
                        served++;
                    }
                });
                Environment.SetEnvironmentVariable("UNITY_STANDIN_URL_REWRITE", "https://downloads.example/=" + root);
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("UNITY_STANDIN_URL_REWRITE", null);
                listener.Stop();
            }
        }

        /// <summary>Lets the game run until the screen holds text, or 10 s of real time pass.</summary>
        static string ScreenWith(TestGame g, string text)
        {
            var clock = Stopwatch.StartNew();
            string s = g.Screen();
            while (!s.Contains(text) && clock.Elapsed.TotalSeconds < 10) s = g.Run("wait 0.1\nscreen");
            return s;
        }

        [Fact]
        public void ANewerVersionPromptsAtStartAndAgainBeforeAJoin()
        {
            using var server = new UpdateServer("9.9.9");
            using var g = new TestGame();
            string dialog = ScreenWith(g, "A NEWER VERSION IS OUT");
            Assert.Contains("you have  v" + UnityEngine.Application.version, dialog);
            Assert.Contains("latest    v9.9.9", dialog);
            Assert.Contains("Test notes.", dialog);
            // LATER closes the prompt, but starting a join must show it again with the choice to
            // join anyway.
            Assert.DoesNotContain("A NEWER VERSION IS OUT", g.Run("click LATER\nscreen"));
            Assert.Contains("[JOIN ANYWAY]", g.Run("click Join Game\nclick CONNECT\nscreen"));

            // UPDATE NOW is checked through the log, which must name the unrewritten download URL.
            // Host.Log is restored in finally so a failure cannot leak the capture into other
            // tests.
            var log = new StringWriter();
            var was = Host.Log;
            Host.Log = log;
            try { g.Run("click UPDATE NOW"); }
            finally { Host.Log = was; }
            Assert.Contains("https://downloads.example/wwflyers/", log.ToString());
        }

        [Fact]
        public void OnlyANewerVersionPromptsAndNoServerMeansNoPrompt()
        {
            // The served version equals the running one. The loop waits until one response is
            // counted, then allows 0.5 s more to confirm that no prompt follows.
            using (var server = new UpdateServer(UnityEngine.Application.version))
            using (var g = new TestGame())
            {
                var clock = Stopwatch.StartNew();
                while (server.served == 0 && clock.Elapsed.TotalSeconds < 10) g.Run("wait 0.1");
                Assert.Equal(1, server.served);
                Assert.DoesNotContain("A NEWER VERSION IS OUT", g.Run("wait 0.5\nscreen"));
            }

            var log = new StringWriter();
            var was = Host.Log;
            Host.Log = log;
            try
            {
                // No test server listens on this loopback port, so the check must fail, log that
                // it was skipped and leave the menu usable without a prompt.
                Environment.SetEnvironmentVariable("UNITY_STANDIN_URL_REWRITE", "https://downloads.example/=http://127.0.0.1:9/");
                using var g = new TestGame();
                var clock = Stopwatch.StartNew();
                while (!log.ToString().Contains("[Update] check skipped") && clock.Elapsed.TotalSeconds < 10) g.Run("wait 0.1");
                Assert.Contains("[Update] check skipped", log.ToString());
                Assert.Contains("[Single Player]", g.Screen());
                Assert.DoesNotContain("A NEWER VERSION IS OUT", g.Screen());
            }
            finally
            {
                Host.Log = was;
                Environment.SetEnvironmentVariable("UNITY_STANDIN_URL_REWRITE", null);
            }
        }
    }
}
