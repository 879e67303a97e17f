/*
 * Plays single player through the menus, as a cannon gunner and as a spectator: firing and
 * reloading, spectating and re-entering, the gun's respawn and binoculars, and following a plane
 * by clicking its tag. The tests read MatchManager.I and PlayerGun.Local, static handles whose
 * targets change when objects respawn.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>Single player as a cannon gunner, spectating, and the pause menu.</summary>
    public class GunnerTests
    {
        /// <summary>
        /// Picks single player, the gunner role and the cannon, then waits two seconds so the gun's
        /// HUD is up before the screen is read.
        /// </summary>
        const string ManTheCannon = "click Single Player\nclick CANNON GUNNER\nclick MAN THE CANNON\nwait 2\nscreen";

        [Fact]
        public void GunnerFiresRidesTheShellAndReloads()
        {
            using var g = new TestGame();
            string s = g.Run(ManTheCannon);
            foreach (string part in new[] { "TRAVERSE", "ELEVATION", "RANGE", "LOADED" })
                Assert.Contains(part, s);
            Assert.True(MatchManager.I.IsGunner);

            // a low shot lands in a couple of seconds
            Assert.Contains("SHELL CAM", g.Run("key S 2\nwait 2\nkey Space\nscreen"));
            var shell = Object.FindObjectsOfType<Bomb>().Single(b => b.owner == PlayerGun.Local.GetComponent<Owner>());
            Assert.Contains("RELOADING", g.Run("key C\nscreen"));
            s = g.Run("wait 4\nscreen");
            // A destroyed Unity object compares equal to null, so this checks that the shell has
            // burst within the four-second wait.
            Assert.True(shell == null);
            Assert.Contains("LOADED", s);
            Assert.DoesNotContain("RELOADING", s);
        }

        [Fact]
        public void SpectateFollowAndEnterTheGameAgain()
        {
            using var g = new TestGame();
            g.Run("click Single Player\nclick TAKE OFF\nwait 1");
            var mm = MatchManager.I;
            string s = g.Run("key Escape\nclick SPECTATE\nscreen");
            Assert.Contains("SPECTATING", s);
            Assert.True(mm.IsSpectating);
            Assert.True(mm.PlayerPlane == null);
            Assert.Matches(@"FOLLOWING: \w+", g.Run("key F\nscreen"));
            s = g.Run("key Escape\nkey Escape\nclick ENTER GAME\nwait 0.5\nscreen");
            Assert.False(mm.IsSpectating);
            Assert.True(mm.PlayerPlane != null);
            Assert.Contains("SPEED", s);
            Assert.DoesNotContain("SPECTATING", s);

            // a view still following a plane when the round ended flies free when spectating again
            g.Run("key Escape\nclick SPECTATE\nkey F");
            // Setting the Allies' score to 4000 ends the round on the next frame while the view is
            // still following a plane.
            BattleStats.TeamScore[(int)Team.Allies] = 4000;
            s = g.Run("wait 0.1\nclick BACK TO MENU\nclick Single Player\nclick TAKE OFF\nwait 0.5\nkey Escape\nclick SPECTATE\nwait 0.2\nscreen");
            Assert.Contains("SPECTATING", s);
            Assert.DoesNotContain("FOLLOWING", s);
        }

        [Fact]
        public void GunRespawnsAndBinocularsLookUpWithTheMouse()
        {
            using var g = new TestGame();
            g.Run(ManTheCannon);
            var mm = MatchManager.I;
            mm.respawnDelay = 1f;
            var gun = PlayerGun.Local;
            // With respawnDelay at 1 s, the destroyed banner shows at 0.2 s, and by 1.4 s a new
            // gun is in place, a different object from the dead one.
            gun.GetComponent<Damageable>().Die();
            string s = g.Run("wait 0.2\nscreen");
            Assert.Contains("CANNON DESTROYED", s);
            Assert.Contains("Respawning in", s);
            Assert.Contains("TRAVERSE", g.Run("wait 1.2\nscreen"));
            Assert.True(PlayerGun.Local != null && PlayerGun.Local != gun);

            g.Run("key V\nwait 0.5");
            Assert.Contains("BINOCULARS", g.Screen());
            g.Run("mouse 0 20 0.5\nwait 0.5");
            // Moving the mouse 20 up over half a second must tilt the camera until its forward
            // vector points more than 0.2 upward.
            Assert.True(Camera.main.transform.forward.y > 0.2f);
        }

        [Fact]
        public void ClickingAPlanesTagFollowsIt()
        {
            using var g = new TestGame();
            g.Run("click Single Player\nclick TAKE OFF\nwait 1\nkey Escape\nclick SPECTATE\nwait 0.2");
            var cam = Camera.main;
            // a plane held still in the middle of the view
            var plane = Damageable.All.First(d => d.kind == TargetKind.Plane);
            plane.GetComponent<PlaneController>().enabled = false;
            plane.transform.position = cam.transform.position + cam.transform.forward * 150f;
            g.Run("wait 0.1");
            // The tag is taken as 7 units above the plane; the mouse moves by the gap from its
            // current position, plus 4 pixels up, before the left click.
            var tag = cam.WorldToScreenPoint(plane.transform.position + Vector3.up * 7f);
            var at = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
            g.Run($"mouse {tag.x - at.x:0} {tag.y + 4f - at.y:0}\nbutton left");
            Assert.Same(plane, cam.GetComponent<SpectatorCam>().Following);
        }
    }
}
