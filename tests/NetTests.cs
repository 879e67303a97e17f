/*
 * Tests hosting and joining over UDP. PlayerProcess runs separate player executables in real time,
 * while TestGame runs one game in-process, stepped against the wall clock by RunUntil alongside a
 * host process. Raw UdpClient sockets act as silent or scripted clients by sending
 * NetCodec-encoded messages to NetSession.Port; the fixed ports are one reason parallel test runs
 * are switched off.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WWFlyers.Net;
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>Hosting a game and joining it over UDP.</summary>
    public class NetTests
    {
        [Fact]
        public void AClientJoinsTheHostsLobbyPlaysAndChats()
        {
            using var host = new PlayerProcess(null, "-uipage", "host");
            host.Send("fill Pilot Hosty\nclick OPEN LOBBY");
            // The host process gets up to 20 seconds to report that it listens on port 7778 before
            // the client is started with -join.
            Assert.True(host.WaitForOutput("Listening on UDP port 7778", 20));
            using var client = new PlayerProcess(null, "-join", "127.0.0.1", "-name", "Clienty");
            Assert.Contains("Hosty  (host)", client.ScreenWith("Hosty"));
            Assert.Contains("Clienty", host.ScreenWith("Clienty"));
            client.Send("click AXIS");
            host.Send("click START MATCH");
            Assert.Contains("ALLIES 0", host.ScreenWith("SPEED"));
            Assert.Contains("AXIS 0", client.ScreenWith("SPEED"));
            client.Send("key Y\ntype hello from the front\nkey Enter");
            Assert.Contains("Clienty: hello from the front", host.ScreenWith("hello from the front"));
            host.Send("quit");
            // When the host quits, the client goes back to the join page and shows the server's
            // reason.
            Assert.Contains("JOIN A GAME", client.ScreenWith("The server closed the game."));
        }

        [Fact]
        public void JoinFailuresReturnWithAReason()
        {
            using var g = new TestGame();
            g.Run("click Join Game");
            Assert.Contains("Cannot find the server", g.Run("fill host:port no.such.host.invalid\nclick CONNECT\nscreen"));
            // Nothing listens on 7779 yet, so the connect is refused; the same port is then bound
            // below by a socket that never replies.
            Assert.Contains("refused", g.Run("fill host:port 127.0.0.1:7779\nclick CONNECT\nwait 1\nscreen"));
            // A server that never answers: the Connecting page gives up after 10 seconds.
            using var mute = new UdpClient(new IPEndPoint(IPAddress.Loopback, 7779));
            Assert.Contains("Connecting to 127.0.0.1...", g.Run("click CONNECT\nwait 1\nscreen"));
            Assert.Contains("No answer from the server.", g.Run("wait 10\nscreen"));
        }

        [Fact]
        public void AClientThatFallsSilentIsDropped()
        {
            using var g = new TestGame();
            g.Run("click Host Game\nclick OPEN LOBBY");
            // The ghost sends a single Hello and then stays silent. It must be listed after 1 s,
            // be answered with Welcome, and be gone from the lobby after 11 more seconds.
            using var ghost = new UdpClient();
            ghost.Connect(IPAddress.Loopback, NetSession.Port);
            byte[] hello = NetCodec.Encode(Msg.Hello, "Ghost");
            ghost.Send(hello, hello.Length);
            Assert.Contains("Ghost", g.Run("wait 1\nscreen"));
            var from = new IPEndPoint(IPAddress.Any, 0);
            NetCodec.Decode(ghost.Receive(ref from), out Msg answer);
            Assert.Equal(Msg.Welcome, answer);
            Assert.DoesNotContain("Ghost", g.Run("wait 11\nscreen"));
            // leaving the lobby goes back to the title
            Assert.Contains("[Single Player]", g.Run("click LEAVE\nscreen"));
        }

        /// <summary>Steps the in-process game at about real time until done holds; false when the time runs out first.</summary>
        static bool RunUntil(TestGame g, float seconds, System.Func<bool> done)
        {
            // Each pass steps 0.05 s of game time and then sleeps 40 ms, so game time runs close
            // to wall time and the host process can answer between steps; done is checked before
            // the first step.
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                g.Run("wait 0.05");
                Thread.Sleep(40);
            }
            return true;
        }

        [Fact]
        public void AClientsPlaneThatDiesOnTheClientFliesAgainAfterTheDelay()
        {
            using var host = new PlayerProcess(null, "-uipage", "host");
            host.Send("click OPEN LOBBY");
            Assert.True(host.WaitForOutput("Listening on UDP port 7778", 20));
            using var g = new TestGame();
            var mm = MatchManager.I;
            g.Run("click Join Game\nfill host:port 127.0.0.1\nclick CONNECT");
            Assert.True(RunUntil(g, 10, () => NetSession.I.Connected));
            host.Send("click START MATCH");
            Assert.True(RunUntil(g, 10, () => mm.PlayerPlane != null));
            var first = mm.PlayerPlane;
            // done never holds, so this only lets the match run for about a second before the
            // plane is destroyed.
            RunUntil(g, 1, () => false);
            first.GetComponent<Damageable>().Die();
            var watch = Stopwatch.StartNew();
            Assert.True(RunUntil(g, 10, () => mm.PlayerPlane != null && mm.PlayerPlane != first));
            // The new plane must arrive between half a second before and one second after
            // respawnDelay, measured in wall time.
            Assert.InRange(watch.Elapsed.TotalSeconds, mm.respawnDelay - 0.5, mm.respawnDelay + 1);
            Assert.Contains("HULL  100%", g.Screen());
        }

        [Fact]
        public void AHumanWhoEntersAFullSideWaitsForADownedBotsSeatAndGivesItBackOnLeaving()
        {
            using var g = new TestGame();
            g.Run("click Host Game\nclick OPEN LOBBY\nclick START MATCH\nwait 0.5");
            var mm = MatchManager.I;
            using var ghost = new UdpClient();
            ghost.Connect(IPAddress.Loopback, NetSession.Port);
            // Send encodes a message with NetCodec and sends it from the ghost socket;
            // CentralPlanes counts living Central planes.
            void Send(Msg type, params object[] fields) { byte[] data = NetCodec.Encode(type, fields); ghost.Send(data, data.Length); }
            int CentralPlanes() => Damageable.All.Count(d => d.kind == TargetKind.Plane && d.team == Team.Central && !d.Dead);
            Send(Msg.Hello, "Ghost");
            // The ghost chooses the Central side as a pilot and enters while that side already has
            // six planes, so at first it gets no plane.
            Send(Msg.Choice, (byte)Team.Central, (byte)0, false, (byte)PlayerRole.Pilot);
            Send(Msg.Enter);
            g.Run("wait 0.5");
            var ghostHuman = mm.AllHumans().Single(h => h.name == "Ghost");
            Assert.Null(ghostHuman.plane);
            Assert.Equal(6, CentralPlanes());

            var bot = Damageable.All.First(d => d.kind == TargetKind.Plane && d.team == Team.Central && !d.GetComponent<Owner>().isHuman);
            // Downing one Central bot hands its seat to the ghost: the plane count and the six
            // Central records stay the same.
            bot.Die();
            g.Run("wait 0.1");
            Assert.NotNull(ghostHuman.plane);
            Assert.Equal(6, CentralPlanes());
            Assert.Equal(6, mm.Records.Count(r => r.team == Team.Central));

            // After Bye the seat goes back to a bot, leaving six Central planes and all six
            // Central records non-human.
            Send(Msg.Bye);
            g.Run("wait 0.5");
            Assert.Equal(6, CentralPlanes());
            Assert.Equal(6, mm.Records.Count(r => r.team == Team.Central && !r.isHuman));
        }
    }
}
