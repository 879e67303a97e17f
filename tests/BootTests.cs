/*
 * Each test boots its own in-process TestGame and drives it with console command scripts, then
 * checks the text that the screen command prints. The options test hands one PrefsFile to two
 * games in turn, so the second boot reads what the first one wrote.
 */
using Xunit;

namespace WWFlyers.Tests
{
    /// <summary>The game boots to its title, the help card and the options page.</summary>
    public class BootTests
    {
        [Fact]
        public void BootsToTheTitleScreen()
        {
            using var g = new TestGame();
            string s = g.Screen();
            Assert.Contains("WW FLYERS", s);
            Assert.Contains("ARCADE AIR COMBAT OF THE GREAT WAR", s);
            foreach (string b in new[] { "[Single Player]", "[Host Game]", "[Join Game]", "[Quit]" })
                Assert.Contains(b, s);
            // The pattern requires a three-part version number followed by a build date that
            // starts with a four-digit year; the rest of the date is not checked.
            Assert.Matches(@"v\d+\.\d+\.\d+  -  built \d{4}-", s);
            Assert.Contains("No controller detected", s);
            // The pad command and the screen read share one Run, so the controller line is read
            // after the pad is attached.
            Assert.Contains("Controller: ", g.Run("pad\nscreen"));
            // With a pad in, the menu is played with it: the D-pad moves down a button, south presses it.
            Assert.Contains("HOST A GAME", g.Run("pad dpad/down\npad buttonSouth\nscreen"));
        }

        [Fact]
        public void HelpCardOpensOnThisMatchTurnsPagesAndCloses()
        {
            using var g = new TestGame();
            string first = g.Run("key H\nscreen");
            Assert.Contains("THIS MATCH", first);
            Assert.Contains("page 1 of 6", first);
            Assert.Contains("page 2 of 6", g.Run("key RightArrow\nscreen"));
            Assert.Contains("page 1 of 6", g.Run("key LeftArrow\nscreen"));
            // Going left from page 1 wraps round to the last page, 6.
            Assert.Contains("page 6 of 6", g.Run("key LeftArrow\nscreen"));
            Assert.Contains("page 4 of 6", g.Run("key Digit4\nscreen"));
            Assert.DoesNotContain("page 4 of 6", g.Run("key Escape\nscreen"));
        }

        [Fact]
        public void OptionsKeepTheirSettingsAcrossARestart()
        {
            using var prefs = new PrefsFile();
            using (var g = new TestGame(prefs))
            {
                string options = g.Run("key Escape\nscreen");
                Assert.Contains("SOUND", options);
                Assert.Contains("DISPLAY: FULLSCREEN", options);
                Assert.Contains("MUSIC  30%", g.Run("slide Music 0.3\nscreen"));
                Assert.Contains("DISPLAY: WINDOWED", g.Run("key F11\nscreen"));
            }
            using (var g = new TestGame(prefs))
            {
                string options = g.Run("key Escape\nscreen");
                Assert.Contains("MUSIC  30%", options);
                Assert.Contains("DISPLAY: WINDOWED", options);
            }
        }
    }
}
