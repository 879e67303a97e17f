using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Scoreboard record for one pilot - a MatchManager-owned plain class, not a
    /// MonoBehaviour, so it survives plane swaps and respawns.
    /// </summary>
    public class PilotRecord
    {
        public string name = "Bot";
        public int id;
        public Team team;
        public bool isHuman;
        public int score;
        public int kills;
        public int deaths;
    }

    /// <summary>
    /// Thin façade kept for the many writers that stamp killer identity:
    /// team, identity, and the three stat properties delegate to the PilotRecord.
    /// </summary>
    public class Owner : MonoBehaviour
    {
        public Team team;
        public bool isHuman;
        public string playerName = "Bot";
        /// <summary>
        /// The record is created per component unless something replaces it, so stats only persist
        /// when a shared record is assigned.
        /// </summary>
        public PilotRecord rec = new PilotRecord();

        // delegating façade: every existing reader/writer transparently feeds the
        // scoreboard record instead of a disposable component
        public int score { get => rec.score; set => rec.score = value; }
        public int kills { get => rec.kills; set => rec.kills = value; }
        public int deaths { get => rec.deaths; set => rec.deaths = value; }

        public void AddKill(Damageable victim)
        {
            // A null victim or same-team victim is charged the team-kill penalty too; no kill is
            // counted.
            if (victim == null || victim.team == team)
            {
                rec.score -= 5; // team kill penalty
                return;
            }
            rec.kills += 1;
            // Score rises by the victim's own value, so different targets are worth different
            // amounts.
            rec.score += victim.scoreValue;
        }
    }
}
