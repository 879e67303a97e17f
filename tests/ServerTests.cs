/*
 * Runs a dedicated server as a separate process in a temporary folder with its own server.cfg.
 * Also checks ServerConfig parsing, with Host.Log captured to count the warnings it writes.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityStandIn;
using WWFlyers.Net;
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>The dedicated server and its server.cfg.</summary>
    public class ServerTests
    {
        [Fact]
        public void ADedicatedServerRunsRoundAfterRoundForAClientThatEntersByItself()
        {
            string dir = Directory.CreateTempSubdirectory("wwflyers-server").FullName;
            try
            {
                // Two per side and 0.2 minutes (12 seconds) per round, so a round ends inside the
                // 25-second waits.
                File.WriteAllText(Path.Combine(dir, "server.cfg"), "team_size = 2\nmatch_minutes = 0.2\n");
                using var server = new PlayerProcess(dir, "-batchmode", "-nographics", "-server");
                Assert.True(server.WaitForOutput("Round started", 20));
                Assert.Contains("Listening on UDP port 7778", server.Output);
                using var client = new PlayerProcess(null, "-join", "127.0.0.1", "-name", "Solo", "-autoenter", "-team", "axis");
                // The client was started with -autoenter on axis; within 25 seconds it must see a
                // round result and the next-battle countdown.
                Assert.Matches("VICTORY|DEFEAT|STALEMATE", client.ScreenWith("Next battle in", 25));
                Assert.Contains("Solo joined", server.Output);
                Assert.True(server.WaitForOutput("Round over: ", 5));
                // a side full of bots takes the client in at the latest from the next round on
                client.ScreenWith("Next battle", 25, absent: true);
                Assert.Contains("AXIS 0", client.ScreenWith("SPEED", 5));
                Assert.Equal(2, Regex.Matches(server.Output, "Round started").Count);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void ServerCfgFallsBackToDefaultsForMissingOrBadLines()
        {
            var log = new StringWriter();
            var was = Host.Log;
            Host.Log = log;
            try
            {
                var cfg = ServerConfig.Parse("# test\nteam_size = 3\nmatch_minutes = 2.5  # short\nscore_limit = lots\nfriendly_fire = on\nbogus\n");
                Assert.Equal((3, 2.5f, 4000, true), (cfg.teamSize, cfg.matchMinutes, cfg.scoreLimit, cfg.friendlyFire));
                Assert.Contains("line 4", log.ToString());
                Assert.Contains("line 6", log.ToString());
                Assert.Contains("no score_limit, using the default", log.ToString());
                var shipped = ServerConfig.Load(Path.Combine(AppContext.BaseDirectory, "server.cfg"));
                var defaults = new ServerConfig();
                Assert.Equal((defaults.teamSize, 10f, 4000, false), (shipped.teamSize, shipped.matchMinutes, shipped.scoreLimit, shipped.friendlyFire));
                // Three log lines in all: the two bad lines and the missing score_limit, so
                // loading the shipped file writes none.
                Assert.Equal(3, log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
            }
            finally { Host.Log = was; }
        }
    }
}
