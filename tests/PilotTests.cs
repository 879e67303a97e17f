/*
 * Plays single-player matches as a pilot: take-off, hits, bombing, scoring, round ends and
 * respawns. The tests set up cases by reaching into live objects. They freeze targets by disabling
 * BotPilot and PlaneController, and they set respawnDelay, roundSeconds, outOfBoundsSeconds or the
 * BattleStats team scores directly so events happen within seconds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>Single player as a pilot, a whole battle.</summary>
    public class PilotTests
    {
        /// <summary>
        /// Returns the first living Central plane in Damageable.All; First throws if there is none.
        /// </summary>
        static Damageable Enemy() => Damageable.All.First(d => d.kind == TargetKind.Plane && d.team == Team.Central && !d.Dead);

        [Fact]
        public void TakeOffFliesFiresAndBombs()
        {
            using var g = new TestGame();
            string hud = g.Run("click Single Player\nclick TAKE OFF\nwait 3\nscreen");
            // After 3 seconds the clock must read 9:5x, the speed must have three digits, and the
            // altitude must be 100 to 299 m.
            Assert.Matches(@"ALLIES \d+ +9:5\d +\d+ AXIS", hud);
            Assert.Matches(@"SPEED  \d{3} km/h", hud);
            Assert.Matches(@"ALT    (1\d\d|2\d\d) m", hud);
            Assert.Contains("HULL  100%", hud);
            var mm = MatchManager.I;
            Assert.Equal(6, mm.Records.Count(r => r.team == Team.Central));

            // an enemy held still ahead of the guns takes hits
            var me = mm.PlayerPlane.transform;
            var target = Enemy();
            target.GetComponent<BotPilot>().enabled = false;
            target.GetComponent<PlaneController>().enabled = false;
            // The target is placed 150 units straight ahead with the player's rotation, so half a
            // second of fire from Space must lower its health.
            target.transform.SetPositionAndRotation(me.position + me.forward * 150f, me.rotation);
            g.Run("key Space 0.5\nwait 0.5");
            Assert.True(target.Health < target.maxHealth);
            Object.Destroy(target.gameObject);

            // a bomb leaves the bay, falls and bursts on the ground
            var bay = mm.PlayerPlane.GetComponent<BombBay>();
            // The expected count is computed from bay.bombs before g.Run presses B, so it is one
            // below what the bay held before the drop.
            Assert.Contains("BOMBS  " + (bay.bombs - 1), g.Run("key B\nscreen"));
            var bomb = Object.FindObjectsOfType<Bomb>().Single(b => b.owner == bay.GetComponent<Owner>());
            g.Run("wait 8");
            Assert.True(bomb == null);
            Assert.NotNull(Object.FindObjectOfType<Crater>());

            // a bomb still falling when the player leaves does not land in the next battle
            g.Run("key B");
            bomb = Object.FindObjectsOfType<Bomb>().Single(b => b.owner == bay.GetComponent<Owner>());
            // The player leaves mid-fall and flies again for 8 seconds; the old bomb must be gone,
            // and neither side may have a soldier counted as lost.
            g.Run("key Escape\nclick LEAVE GAME\nclick Single Player\nclick TAKE OFF\nwait 8");
            Assert.True(bomb == null);
            Assert.Equal(0, BattleStats.Lost[(int)Team.Allies, (int)TargetKind.Soldier] + BattleStats.Lost[(int)Team.Central, (int)TargetKind.Soldier]);
        }

        [Fact]
        public void ScoresPopUpAndTheRoundEndsOnTheLimitOrTheClock()
        {
            using var g = new TestGame();
            g.Run("click Single Player\nclick TAKE OFF\nwait 0.5");
            var mm = MatchManager.I;
            var enemy = Enemy();
            // 9999 damage credited to the player's Owner kills the enemy outright and scores a
            // 100-point aircraft kill.
            enemy.Hit(9999f, mm.PlayerPlane.GetComponent<Owner>());
            string s = g.Run("wait 0.1\nscreen");
            Assert.Contains("+100 AIRCRAFT", s);
            Assert.Contains("Pilot shot down " + enemy.displayName, s);
            Assert.Contains("KILLS  1   SCORE  100", s);

            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            // An Allies score of 4000 ends the round as a victory on the next frame.
            BattleStats.TeamScore[(int)Team.Allies] = 4000;
            Assert.Contains("VICTORY", g.Run("wait 0.1\nscreen"));
            Assert.Equal(Team.Allies, mm.Winner);
            Assert.True(MatchManager.RoundOver);
            // the cursor is free and the view drifts away from the plane over the field
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            var cam = Camera.main.transform;
            var was = cam.position;
            g.Run("wait 3");
            Assert.True(Vector3.Distance(was, cam.position) > 20f);
            Assert.True(Vector3.Distance(mm.PlayerPlane.transform.position, cam.position) > 60f);
            Assert.Contains("[Single Player]", g.Run("click BACK TO MENU\nscreen"));

            // when the clock runs out the higher score wins; level scores are a draw
            mm.roundSeconds = 1f;
            g.Run("click Single Player\nclick TAKE OFF\nwait 0.2");
            BattleStats.TeamScore[(int)Team.Central] = 500;
            Assert.Contains("DEFEAT", g.Run("wait 1\nscreen"));
            Assert.Equal(Team.Central, mm.Winner);
            Assert.Contains("STALEMATE", g.Run("click BACK TO MENU\nclick Single Player\nclick TAKE OFF\nwait 1.2\nscreen"));
            Assert.Equal(Team.None, mm.Winner);
        }

        [Fact]
        public void DownedPilotsComeBackAfterCrashingOrLeavingTheField()
        {
            using var g = new TestGame();
            g.Run("click Single Player\nclick TAKE OFF\nwait 0.5");
            var mm = MatchManager.I;
            mm.respawnDelay = 1f;
            mm.outOfBoundsSeconds = 1.5f;

            var first = mm.PlayerPlane;
            // Placed 6 units up and pointing 45 degrees down, the plane hits the ground within 0.3
            // s.
            first.transform.SetPositionAndRotation(new Vector3(0f, 6f, 0f), Quaternion.LookRotation(new Vector3(0f, -1f, 1f)));
            string s = g.Run("wait 0.3\nscreen");
            Assert.Contains("Pilot crashed", s);
            Assert.Contains("SHOT DOWN", s);
            Assert.DoesNotContain("Respawning", g.Run("wait 1\nscreen"));
            Assert.True(mm.PlayerPlane != null && mm.PlayerPlane != first);

            // The plane is placed 100 units past boundsZ with outOfBoundsSeconds at 1.5. The
            // warning shows at 0.5 s, and by 1.7 s the plane is down, the player's second death.
            mm.PlayerPlane.transform.position = new Vector3(0f, 200f, mm.boundsZ + 100f);
            Assert.Contains("LEAVING THE BATTLEFIELD", g.Run("wait 0.5\nscreen"));
            Assert.Contains("Respawning in", g.Run("wait 1.2\nscreen"));
            Assert.Equal(2, mm.PlayerRec.deaths);

            // two planes that touch are both destroyed
            g.Run("wait 1.2");
            var enemy = Enemy();
            // Moving an enemy onto the player's position makes the two planes touch; the enemy
            // must be dead 0.1 s later.
            enemy.transform.position = mm.PlayerPlane.transform.position;
            g.Run("wait 0.1");
            Assert.True(enemy.Dead);
            Assert.Contains("SHOT DOWN", g.Screen());
        }
    }
}
