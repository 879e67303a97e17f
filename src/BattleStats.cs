using System;

namespace WWFlyers {
    /// <summary>Running kill tallies and team scores for the battle.</summary>
    public static class BattleStats {
        static bool hooked;

        /// <summary>
        /// Indexed by (int)Team and (int)TargetKind, so both enums must stay within 3 and 5 values
        /// or the increment in OnKilled throws.
        /// </summary>
        public static readonly int[,] Lost = new int[3, 5];

        // An enemy kill is worth the victim's score value; a friendly kill is worth nothing.
        public static readonly int[] TeamScore = new int[3];

        /// <summary>
        /// Only plane kills and crashes reach the feed, tagged with the attacker's team or, with no
        /// enemy attacker, the victim's.
        /// </summary>
        public static event Action<string, Team> Feed;

        /// <summary>Fires when an enemy kill is scored, with the attacker, the victim's
        /// kind label and its points.</summary>
        public static event Action<Owner, string, int> Scored;

        public static event Action<string, int> LocalScored;

        /// <summary>
        /// Raised from outside this class; nothing here calls it.
        /// </summary>
        public static void RaiseLocalScored(string label, int pts) {
            LocalScored?.Invoke(label, pts);
        }

        static string KindLabel(TargetKind k) {
            switch (k) {
                case TargetKind.Gun: return "GUN";
                case TargetKind.Tank: return "TANK";
                case TargetKind.Plane: return "AIRCRAFT";
                default: return "SOLDIER";
            }
        }

        public static void RaiseFeed(string text, Team t) {
            Feed?.Invoke(text, t);
        }

        /// <summary>Subscribes to kills once; later calls do nothing.</summary>
        public static void Hook() {
            // The flag keeps a second call from subscribing OnKilled again, which would count
            // every kill twice.
            if (hooked) return;
            hooked = true;
            Damageable.AnyKilled += OnKilled;
        }

        public static void Reset() {
            // Clears the tallies in place because the arrays are readonly and shared by reference.
            Array.Clear(Lost, 0, Lost.Length);
            Array.Clear(TeamScore, 0, TeamScore.Length);
            if (!hooked) Hook();
        }

        static void OnKilled(Damageable victim, Owner attacker) {
            if (MatchManager.RoundOver) return; // kills after the round is over do not count
            // Losses count for any death, friendly or not, including a null attacker.
            Lost[(int)victim.team, (int)victim.kind]++;
            if (attacker != null) {
                attacker.AddKill(victim);
                if (attacker.team != victim.team) {
                    TeamScore[(int)attacker.team] += victim.scoreValue;
                    Scored?.Invoke(attacker, KindLabel(victim.kind), victim.scoreValue);
                }
            }

            // Plane kills get a bot taunt.
            if (victim.kind == TargetKind.Plane) BotTaunts.OnPlaneKill(attacker, victim);

            // Only plane kills make the feed.
            if (victim.kind != TargetKind.Plane) return;
            // An empty displayName falls back to a generic pilot label.
            string who = victim.displayName.Length > 0 ? victim.displayName : "A pilot";
            Feed?.Invoke(attacker != null && attacker.team != victim.team
                ? $"{attacker.playerName} shot down {who}" : $"{who} crashed", attacker != null ? attacker.team : victim.team);

            var o = victim.GetComponent<Owner>();
            if (o != null && victim.kind == TargetKind.Plane) o.deaths++;
        }

        /// <summary>
        /// Reads the same loss tally OnKilled fills; a fresh battle reads zero after Reset.
        /// </summary>
        public static int Count(Team t, TargetKind k) => Lost[(int)t, (int)k];
    }
}
