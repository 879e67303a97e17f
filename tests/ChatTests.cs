/*
 * Flies a single-player match and checks the chat box: sending lines, the composing keys, bot
 * replies heard through NetSession.ChatReceived, cursor locking, and banter after a kill. Handlers
 * added to the static ChatReceived event, and swaps of Host.Log or Host.FixedDt, are undone in
 * finally blocks, so a failed assertion does not carry them into later tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using WWFlyers.Net;
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>The chat box and the bots' banter in single player.</summary>
    public class ChatTests
    {
        /// <summary>
        /// Starts a single-player flight and returns the name of the first record that is not
        /// human, so a test can address a bot that is in the match.
        /// </summary>
        static string Fly(TestGame g)
        {
            g.Run("click Single Player\nclick TAKE OFF\nwait 1");
            return MatchManager.I.Records.First(r => !r.isHuman).name;
        }

        [Fact]
        public void ALineIsShownAndTheBotItNamesAnswers()
        {
            using var g = new TestGame();
            string bot = Fly(g);
            // Y opens the box and Enter sends the line; the four-second wait gives the named bot
            // time to reply before the screen is read.
            string s = g.Run("key Y\ntype hello " + bot + ", nice shooting\nkey Enter\nwait 4\nscreen");
            Assert.Contains("Pilot: hello " + bot + ", nice shooting", s);
            Assert.Contains(bot + ": ", s);
        }

        [Fact]
        public void ComposingKeysRecallCompleteCapAndCancel()
        {
            using var g = new TestGame();
            string bot = Fly(g);
            g.Run("key Y\ntype first line\nkey Enter");
            Assert.Contains("Say: first line", g.Run("key Y\nkey UpArrow\nscreen"));
            string back = g.Run("key DownArrow\nscreen");
            Assert.Contains("Say: ", back);
            Assert.DoesNotContain("Say: first line", back);
            // Typing the first four letters after @ and pressing Tab fills in the whole name and
            // adds a space.
            Assert.Contains("Say: @" + bot + " ", g.Run("type @" + bot.Substring(0, 4) + "\nkey Tab\nscreen"));
            // with the caret before the @ there is nothing to complete
            var log = new System.IO.StringWriter();
            var was = Host.Log;
            Host.Log = log;
            try { Assert.Contains("Say: |@" + bot + " ", g.Run("key Home\nkey Tab\nscreen")); }
            finally { Host.Log = was; }
            Assert.DoesNotContain("Exception", log.ToString());
            string closed = g.Run("key Escape\nscreen");
            Assert.DoesNotContain("Say:", closed);
            Assert.DoesNotContain("Pilot: @", closed);
            Assert.DoesNotContain("LEAVE GAME", closed);
            // 130 characters are typed, but the screen must hold exactly 120 of them and never
            // 121.
            string capped = g.Run("key Y\ntype " + new string('x', 130) + "\nscreen");
            Assert.Contains("Say: " + new string('x', 120), capped);
            Assert.DoesNotContain(new string('x', 121), capped);
        }

        [Fact]
        public void AddressedBotsAlwaysAnswerInKindOthersKeepTheCooldown()
        {
            using var g = new TestGame();
            string bot = Fly(g);
            var said = new List<ChatMsg>();
            // Only messages of kind 1 are collected.
            System.Action<ChatMsg> hear = m => { if (m.kind == 1) said.Add(m); };
            NetSession.ChatReceived += hear;
            try
            {
                string[] thanks = { "Don't mention it, Pilot.", "Any time, Kamerad.", "Think nothing of it, old sport." };
                string[] insult = { "Insolence! Meet me at five thousand feet.", "Say that over the trenches, Pilot.",
                    "Your mother flies a Zeppelin!", "Keep talking - the flak is listening.", "Bold words for a man in a canvas kite." };
                // A thanks line that names the bot must draw one of the three thanks replies from
                // that bot within 2.5 seconds.
                g.Run("key Y\ntype thanks " + bot + "\nkey Enter\nwait 2.5");
                Assert.Contains(said, m => m.from == bot && thanks.Contains(m.text));
                said.Clear();
                // Named again at once: answered past the cooldowns; an unnamed line just after is not.
                g.Run("key Y\ntype " + bot + " you noob\nkey Enter\nkey Y\ntype what a day\nkey Enter\nwait 3");
                Assert.Single(said);
                Assert.Equal(bot, said[0].from);
                Assert.Contains(said[0].text, insult);
            }
            finally { NetSession.ChatReceived -= hear; }
        }

        [Fact]
        public void ClosingChatRelocksTheCursorOnlyWhenFlying()
        {
            using (var g = new TestGame())
            {
                Fly(g);
                g.Run("key Y");
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                g.Run("type hi\nkey Enter");
                Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            }
            using (var g = new TestGame())
            {
                // In the host lobby nothing is flying, so after sending, the cursor stays free and
                // visible.
                g.Run("click Host Game\nclick OPEN LOBBY\nkey Y\ntype hi all\nkey Enter");
                Assert.Contains("Pilot: hi all", g.Screen());
                Assert.Equal(CursorLockMode.None, Cursor.lockState);
                Assert.True(Cursor.visible);
            }
        }

        [Fact]
        public void ADownedBotAnswersTheBotThatGloated()
        {
            using var g = new TestGame();
            Fly(g);
            // A winning Owner and a deactivated plane Damageable are built by hand, so OnPlaneKill
            // can be called directly with fixed names.
            var winner = new GameObject("Winner").AddComponent<Owner>();
            winner.team = Team.Allies;
            winner.playerName = "Winner Bot";
            var victim = new GameObject("Victim").AddComponent<Damageable>();
            victim.kind = TargetKind.Plane;
            victim.team = Team.Central;
            victim.displayName = "Loser Bot";
            victim.gameObject.SetActive(false);
            var said = new List<string>();
            System.Action<ChatMsg> hear = m => said.Add(m.from);
            NetSession.ChatReceived += hear;
            float dt = Host.FixedDt;
            // A 0.25 s fixed step makes the 23-second waits between trials cheap; the saved step
            // is put back in finally.
            Host.FixedDt = 0.25f;
            try
            {
                int answers = 0;
                // A trial may pass without the loser speaking. Of 25 trials, at least one must see
                // the loser answer, and the winner's line must come before it.
                for (int trial = 0; trial < 25; trial++)
                {
                    g.Run("wait 23");
                    said.Clear();
                    BotTaunts.OnPlaneKill(winner, victim);
                    g.Run("wait 4");
                    int lost = said.IndexOf("Loser Bot");
                    if (lost < 0) continue;
                    Assert.InRange(said.IndexOf("Winner Bot"), 0, lost);
                    answers++;
                }
                Assert.True(answers > 0);
            }
            finally
            {
                Host.FixedDt = dt;
                NetSession.ChatReceived -= hear;
            }
        }
    }
}
