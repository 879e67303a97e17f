/*
 * Turns plane kills, human chat lines and human joins into chat lines from bots, but only when a
 * NetSession exists and is not in Client mode. Each entry point picks a speaking bot and a bank of
 * lines, then hands them to TryBot. TryBot checks the shared timestamps (lastAny, lastByBot)
 * unless the line is guaranteed, then stamps them, fills in {name} and starts a delayed Say
 * coroutine on NetSession that posts the line. The timestamps are static, so every call shares one
 * timing state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// Bots answer back in the lobby chat - insults, greetings, gg, and war
    /// banter that fires when a human gets themselves shot down. Simple
    /// keyword stage plus canned trash talk.
    ///
    /// A global cooldown and a per-bot cooldown keep the chat readable.
    /// Every line goes through NetSession.Post so all clients see it.
    /// </summary>
    public static class BotTaunts
    {
        /// <summary>
        /// Checked against lastAny by TryBot for optional lines, and by OnHumanChat before it picks
        /// a random bot to chime in.
        /// </summary>
        const float GlobalCooldown = 3.5f;       // a bot speaks at most this often
        /// <summary>
        /// Keyed by bot name string, so two bots with the same name share one timer.
        /// </summary>
        const float PerBotCooldown = 15f;
        /// <summary>
        /// Only read in the bot-vs-bot branch of OnPlaneKill.
        /// </summary>
        const float BotVsBotCooldown = 22f;      // and they rarely talk to EACH other

        /// <summary>
        /// Starting at -99 makes the first check pass at once: at Time.time 0, 0 - (-99) = 99,
        /// which clears every cooldown.
        /// </summary>
        static float lastAny = -99f;
        static float lastBotVsBot = -99f;
        /// <summary>
        /// Entries are overwritten on each line and never removed, so the dictionary holds one
        /// entry per distinct bot name that has spoken.
        /// </summary>
        static readonly Dictionary<string, float> lastByBot = new Dictionary<string, float>();

        // ================================================================================
        //  COMBAT REACTIONS - called on any plane kill
        // ================================================================================

        public static void OnPlaneKill(Owner attacker, Damageable victim)
        {
            // A missing session or a session in Client mode produces no reactions at all.
            if (!Authority()) return;
            if (victim == null || victim.kind != TargetKind.Plane) return;

            // Whether the victim is human comes from the Owner component on its object, while the
            // attacker's status comes from the passed Owner.
            bool humanVictim = IsHumanPilot(victim);
            bool humanAttacker = attacker != null && attacker.isHuman;
            // A bot attacker must be on the other team, so a bot's team kill falls through every
            // branch and says nothing.
            bool botAttacker = attacker != null && !attacker.isHuman && attacker.team != victim.team;

            if (botAttacker && humanVictim)
            {
                // The classic moment: a bot just put a human in the dirt.
                string[] bank = (attacker.team == Team.Allies) ? KilledYouAllied : KilledYouCentral;
                // The bank follows the killer's team, and the downed human's display name fills
                // {name}. The line still has to pass the cooldowns and a 0.8 roll.
                TryBot(attacker.playerName, attacker.team, bank, victim.displayName, 0.8f, guaranteed: false);
            }
            else if (humanAttacker && !humanVictim && attacker.team != victim.team)
            {
                // Human downed a bot. Occasionally the bot grumbles about it.
                string[] bank = (victim.team == Team.Allies) ? YouKilledMeAllied : YouKilledMeCentral;
                // The downed bot is the speaker, so its display name is both the cooldown key and
                // the chat name. The human attacker fills {name}.
                TryBot(victim.displayName, victim.team, bank, attacker.playerName, 0.9f, guaranteed: false);
            }
            else if (botAttacker && !humanVictim && HumansPresent()
                     && Time.time - lastBotVsBot > BotVsBotCooldown)
            {
                // Rare: bots gloat to bots when humans are around to listen.
                lastBotVsBot = Time.time;
                // lastBotVsBot is stamped before the rolls, so a failed winner line still restarts
                // the 22 s window.
                string[] win = (attacker.team == Team.Allies) ? BotWonAllied : BotWonCentral;
                string[] lose = (victim.team == Team.Allies) ? BotLostAllied : BotLostCentral;
                // The winner's line runs first and takes the global cooldown, so the loser
                // answers past the cooldowns, on its own 50% roll, only when the winner spoke.
                // The extra 1.4 s delay keeps the loser speaking after the winner, whose own delay
                // is at most 2 s.
                if (TryBot(attacker.playerName, attacker.team, win, "", 0.6f, guaranteed: false) && Random.value <= 0.5f)
                    TryBot(victim.displayName, victim.team, lose, "", 1f, guaranteed: true, extraDelay: 1.4f);
            }
        }

        // ================================================================================
        //  CHAT REACTIONS - called for human lines
        // ================================================================================

        public static void OnHumanChat(string human, string text)
        {
            // Empty or whitespace-only lines never wake a bot.
            if (!Authority()) return;
            if (string.IsNullOrWhiteSpace(text)) return;

            MatchManager mm = MatchManager.I;
            if (mm == null) return;
            List<PilotRecord> bots = new List<PilotRecord>();
            // Only non-human records can speak, so a lobby with only humans returns here.
            foreach (PilotRecord r in mm.Records) if (!r.isHuman) bots.Add(r);
            if (bots.Count == 0) return;

            // Lowercased once so NamesBot and Classify can match against their lowercase keywords.
            string low = text.ToLowerInvariant();

            // Direct address - a bot's name appears in the message.
            PilotRecord addressed = null;
            // The first bot in record order whose name matches wins, even when several are named.
            foreach (PilotRecord b in bots)
                if (NamesBot(low, b.name)) { addressed = b; break; }

            Moment moment = Classify(low);

            if (addressed != null)
            {
                // Plain replies and questions get the Addressed bank, and other moments keep their
                // own. For example, "Voss, you noob" classifies as Insult and draws from Insult.
                var bank = BankFor(moment == Moment.Reply || moment == Moment.Question ? Moment.Addressed : moment);
                // Guaranteed, so a named bot always answers (given a session to run the
                // coroutine), and the stamps it leaves hold back optional lines for the next
                // cooldowns.
                TryBot(addressed.name, addressed.team, bank, human, 1f, guaranteed: true);
            }
            else if (Time.time - lastAny >= GlobalCooldown && Random.value <= 0.65f)
            {
                // Someone unaddressed chats - one random bot might chime in.
                PilotRecord pick = bots[Random.Range(0, bots.Count)];
                // The outer test has already checked the global cooldown and a 0.65 roll. TryBot
                // rechecks the cooldowns but rolls at chance 1, so the chime-in happens about 65%
                // of the time when the picked bot's own cooldown is clear.
                TryBot(pick.name, pick.team, BankFor(moment), human, 1f, guaranteed: false);
            }
        }

        /// <summary>A human dropped into the lobby (or manned a gun).</summary>
        public static void OnHumanJoined(string human, bool gunner = false)
        {
            if (!Authority()) return;
            MatchManager mm = MatchManager.I;
            if (mm == null) return;
            List<PilotRecord> bots = new List<PilotRecord>();
            foreach (PilotRecord r in mm.Records) if (!r.isHuman) bots.Add(r);
            // Checking for bots first keeps Random.Range off an empty list. Above 0.7 the join
            // goes unremarked, which is about 30% of joins.
            if (bots.Count == 0 || Random.value > 0.7f) return;

            PilotRecord pick = bots[Random.Range(0, bots.Count)];
            // Total delay is 2 s plus TryBot's 0.7–2 s, so 2.7–4 s after the join.
            TryBot(pick.name, pick.team, gunner ? JoinedGunner : Joined, human, 1f, guaranteed: true, extraDelay: 2f);
        }

        // ================================================================================
        //  PLUMBING
        // ================================================================================

        static bool Authority()
        {
            NetSession s = NetSession.I;
            // True for any mode but Client, with a live session required.
            return s != null && s.Mode != NetMode.Client;
        }

        static bool IsHumanPilot(Damageable d)
        {
            // A victim with no Owner component counts as not human.
            Owner o = d.GetComponent<Owner>();
            return o != null && o.isHuman;
        }

        static bool HumansPresent()
        {
            MatchManager mm = MatchManager.I;
            if (mm == null) return false;
            // True when a human is in battle or is not the local one. A lone local human out of
            // battle does not count.
            foreach (Human h in mm.AllHumans())
                if (h.inBattle || !h.isLocal) return true;
            return false;
        }

        // Does the message address this bot? Full name or a distinctive surname.
        static bool NamesBot(string lowMessage, string botName)
        {
            string low = botName.ToLowerInvariant();
            // Full-name match on the lowercased name, anywhere in the message.
            if (lowMessage.Contains(low)) return true;

            // The surname is the text after the last space, so "Werner Voss" gives "voss". A name
            // with no space can only match in full.
            int space = low.LastIndexOf(' ');
            if (space >= 0)
            {
                string surname = low.Substring(space + 1);
                // Surnames shorter than 4 characters are ignored. "voss" (4) qualifies, "ace" (3)
                // would not.
                if (surname.Length >= 4 && lowMessage.Contains(surname)) return true;
            }
            return false;
        }

        static Moment Classify(string t)
        {
            // Categories are tested in a fixed order and the first hit wins. So "nice shot, noob"
            // is an Insult, not a Compliment. "bad " needs a trailing space, so "bad" at the very
            // end of a message does not match.
            string[] insult = { "noob", "suck", "trash", "terrible", "stupid", "idiot", "lame", "bad ", "loser", "garbage" };
            string[] laugh = { "lol", "haha", "lmao", "hehe" };
            string[] compliment = { "nice", "good shot", "well played", "wp", "great", "impressive", "good job" };

            foreach (string w in insult) if (t.Contains(w)) return Moment.Insult;
            if (t.Contains("how are you") || t.Contains("how r u") || t.Contains("how you doing")) return Moment.HowAreYou;
            if (t.Contains("thank") || t.Contains("thx")) return Moment.Thanks;
            if (t.Contains("gg") || t.Contains("good game")) return Moment.Gg;
            foreach (string w in laugh) if (t.Contains(w)) return Moment.Laugh;
            foreach (string w in compliment) if (t.Contains(w)) return Moment.Compliment;
            // The greeting words hi, hello and hey only count at the start of the message, unlike
            // the substring tests above.
            if (t.StartsWith("hi") || t.StartsWith("hello") || t.StartsWith("hey") ||
                t.Contains("greetings") || t.Contains("good morning")) return Moment.Hello;
            // A question mark only matters when no keyword matched earlier, and anything left
            // becomes Reply.
            if (t.Contains("?")) return Moment.Question;
            return Moment.Reply;
        }

        enum Moment { KilledYou, YouKilledMe, BotWon, BotLost, Hello, Gg, Laugh,
                      Compliment, Insult, Question, Addressed, HowAreYou, Thanks, Reply, Joined }

        /// <summary>
        /// Maps a chat moment to its bank. Any moment without a case, Reply included, falls to the
        /// Reply bank.
        /// </summary>
        static string[] BankFor(Moment m)
        {
            switch (m)
            {
                case Moment.Hello: return Hello;
                case Moment.Gg: return Gg;
                case Moment.Laugh: return Laugh;
                case Moment.Compliment: return Compliment;
                case Moment.Insult: return Insult;
                case Moment.Question: return Question;
                case Moment.Addressed: return Addressed;
                case Moment.HowAreYou: return HowAreYou;
                case Moment.Thanks: return Thanks;
                case Moment.Joined: return Joined;
                default: return Reply;
            }
        }

        /// <summary>
        /// guaranteed skips the cooldowns and the chance roll but still stamps both timestamps, so
        /// it delays later optional lines. True when the line was queued.
        /// </summary>
        static bool TryBot(string bot, Team team, string[] bank, string humanName, float chance,
                           bool guaranteed, float extraDelay = 0f)
        {
            // Returns false without stamping anything, so a bad call costs no cooldown.
            if (string.IsNullOrEmpty(bot) || bank == null || bank.Length == 0) return false;
            if (!guaranteed)
            {
                if (Time.time - lastAny < GlobalCooldown) return false;
                // A bot with no entry has never spoken, so it has no per-bot limit.
                if (lastByBot.TryGetValue(bot, out float last) && Time.time - last < PerBotCooldown) return false;
                if (Random.value > chance) return false;
            }

            // Cooldowns are measured from the moment a line is queued, not from when it appears
            // after the delay.
            lastAny = Time.time;
            lastByBot[bot] = Time.time;

            // An empty human name, as in the bot-vs-bot calls, becomes "old chap" wherever the
            // chosen line holds {name}.
            string line = bank[Random.Range(0, bank.Length)]
                .Replace("{name}", string.IsNullOrEmpty(humanName) ? "old chap" : humanName);

            // 0.7–2 s on top of extraDelay, so the reply does not land in the same frame as its
            // trigger.
            float delay = extraDelay + Random.Range(0.7f, 2f);
            NetSession sess = NetSession.I;
            // With no session, nothing is posted, yet the stamps stay and the method still returns
            // true.
            if (sess != null) sess.StartCoroutine(Say(bot, team, line, delay));
            return true;
        }

        static IEnumerator Say(string bot, Team team, string line, float delay)
        {
            // Waits in game time, so the post happens delay seconds later through NetSession.Post.
            yield return new WaitForSeconds(delay);
            NetSession.Post(bot, 1, team, line);
        }

        // ================================================================================
        //  BANKS
        // ================================================================================

        static readonly string[] KilledYouAllied =
        {
            "Tally-ho, {name}! Another one for the squadron.",
            "Cheerio, {name} - mind the landing!",
            "Right in the Hun's bread basket, what?",
            "Better luck next sortie, old bean.",
            "Chocks away - and down you go!",
            "That's one for the mess tonight.",
            "Dreadfully sorry, {name}. Not.",
            "Your engine's cutting out, old sport. Permanently.",
            "Did you leave your goggles in the hangar, {name}?",
            "Jolly good shooting, if I say so myself.",
            "Not to worry, {name} - the Hun taught you nothing?",
        };
        /// <summary>
        /// Chosen when a Central-team bot downs a human, mirroring KilledYouAllied.
        /// </summary>
        static readonly string[] KilledYouCentral =
        {
            "Achtung, {name}! Der Rote Baron sends his regards.",
            "Donnerwetter, what a shot!",
            "Down you go, Tommy - auf Wiedersehen!",
            "Ein weniger for the Kaiser's Luftstreitkrafte.",
            "Gott mit uns, {name} - but not with you.",
            "Zu langsam, {name}. Too slow!",
            "Mind the flak next time, Kamerad.",
            "Perhaps try the infantry, {name}?",
            "Direkt ins Ziel!",
            "Your kite is kindling, {name}.",
            "Ach, so easy. Is that all?",
        };
        /// <summary>
        /// The bot lines spoken after a human shoots that bot down, picked by the downed bot's
        /// team.
        /// </summary>
        static readonly string[] YouKilledMeAllied =
        {
            "Well flown, {name}... damn your eyes.",
            "Blast! A lucky shot, old man.",
            "I'll be back with a fresh kite!",
            "Shot down by a human - how humiliating.",
            "Good show, {name}. Next time I'm at your six.",
            "My word, that stung.",
            "Back to the aerodrome for tea and a new wing.",
        };
        static readonly string[] YouKilledMeCentral =
        {
            "Verdammt! Well flown, {name}.",
            "Ach, a lucky shot, Tommy!",
            "I shall return in a new Fokker!",
            "Mein Motor! You will pay for that, {name}.",
            "Respekt, {name}. This time.",
            "Gott im Himmel, my wing!",
            "Back to the Feldflughafen - and then I find you.",
        };
        /// <summary>
        /// The winner and loser lines for bot-vs-bot kills carry no {name}, matching the empty name
        /// those calls pass.
        /// </summary>
        static readonly string[] BotWonAllied =
        {
            "Another Hun for the tally, chaps!", "Tally-ho!", "One more for the squadron log.", "Splendid! Anyone else care to try?",
        };
        static readonly string[] BotWonCentral =
        {
            "Ein Brite weniger!", "Kamerad, that was Meisterhaft!", "Fur den Kaiser!", "Donnerwetter - another one falls!",
        };
        static readonly string[] BotLostAllied =
        {
            "Curses! Foiled again.", "My wing! Dash it all.", "Blast the Hun!", "I say, that was a bit rich.",
        };
        static readonly string[] BotLostCentral =
        {
            "Mein Gott, my wing!", "Verdammt - the Tommies got me.", "Ach nein!", "Back to the Staffel with my tail between my wheels.",
        };

        /// <summary>
        /// The banks from here to Reply are reached through BankFor from classified chat.
        /// </summary>
        static readonly string[] Hello =
        {
            "Chocks away, {name}! Welcome to the front.", "Guten Tag, {name} - mind the flak.", "Hello there, {name}! Keep your head down.", "Greetings, pilot. Good hunting.",
        };
        static readonly string[] Gg =
        {
            "Splendid sport, all! gg.", "Good game - drinks in the mess!", "Well fought, Kamerad.", "gg, {name}. Same time tomorrow?",
        };
        static readonly string[] Laugh =
        {
            "Ha! Laugh while you can, {name}.", "Jolly good joke, old bean.", "Hah! I'll be laughing from your six.", "Ha ha - very droll, Kamerad.",
        };
        static readonly string[] Compliment =
        {
            "Too kind, {name}. Do mention it in my dispatch.", "Danke, {name}! Flattery won't save you, though.", "Most generous, old sport.", "Careful - you'll make me blush under my goggles.",
        };
        static readonly string[] Insult =
        {
            "Insolence! Meet me at five thousand feet.", "Say that over the trenches, {name}.", "Your mother flies a Zeppelin!", "Keep talking - the flak is listening.", "Bold words for a man in a canvas kite.",
        };
        static readonly string[] Question =
        {
            "Ask the Colonel, {name}.", "Wish I knew, {name}. Probably the weather.", "Frightfully good question. No idea.", "Why not ask the ground crew?", "Hmm, ja... who can say?",
        };
        /// <summary>
        /// Used when a human names a bot but the message is a plain reply or a question.
        /// </summary>
        static readonly string[] Addressed =
        {
            "Yes, {name}? I'm a bit busy dodging flak.", "You called, {name}? Speak up, the engine's loud.", "At your service... from a safe altitude.", "Is that a challenge, {name}? I accept!",
        };
        static readonly string[] HowAreYou =
        {
            "Splendid, {name} - only half my wings are on fire.", "Can't complain - oil leak, but otherwise tip-top.", "Mustn't grumble, old bean. You?", "Bestens, Kamerad! And you?",
        };
        static readonly string[] Thanks =
        {
            "Don't mention it, {name}.", "Any time, Kamerad.", "Think nothing of it, old sport.",
        };
        /// <summary>
        /// The fallback bank for chat that matched no keyword.
        /// </summary>
        static readonly string[] Reply =
        {
            "Quite so, {name}.", "Hmm, ja. Carry on.", "Jolly interesting.", "I say!", "Right-o.", "Noted - over.", "Ach, indeed.",
        };
        /// <summary>
        /// Used by OnHumanJoined for a plain join.
        /// </summary>
        static readonly string[] Joined =
        {
            "Welcome to the squadron, {name}!", "A new pilot - {name}! Let's see what you're made of.", "Willkommen, {name}. Try to keep up.",
        };
        /// <summary>
        /// Used instead of Joined when OnHumanJoined is called with gunner set.
        /// </summary>
        static readonly string[] JoinedGunner =
        {
            "Gunner {name} on the guns - mind the counter-battery!",
            "A new gun crew - {name}! Try not to hit us.",
            "Kanonier {name}, ja? Zeig uns, was du kannst.",
        };
    }
}
