/*
 * Shows a paged help overlay that is created once at startup, outside batch mode, and kept across
 * scene loads. Awake builds the overlay's canvas and its single text label, then hides it. Update
 * polls the keyboard every frame: while closed, a fresh H opens the card unless chat or a focused
 * text field is taking typing; while open, Esc or H closes it and the arrows, PageUp / PageDown or
 * a digit choose one of the pages. Each open or page change calls Render, which rebuilds the whole
 * rich-text string from the header, the tab strip, Page() and the footer. IsOpen and
 * EscapeConsumedFrame are static so other code can read them without a reference to the card.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace WWFlyers
{
    /// <summary>
    /// The "how do I play this thing" card. Press H any time during a match - as a plane, a gun, or
    /// watching - and this card opens. The arrows, PageUp / PageDown or a page's number turn the pages;
    /// H or Esc closes it. It only reads the keyboard and draws text.
    /// </summary>
    public class HelpCard : MonoBehaviour
    {
        /// <summary>
        /// Set only by Boot, and checked there so that a second card is never created.
        /// </summary>
        static HelpCard instance;
        /// <summary>
        /// The canvas object, a child of this one, so hiding it leaves this component running and
        /// Update can still catch the next H.
        /// </summary>
        GameObject root;
        /// <summary>
        /// The only text on the card; Render replaces its whole text on every page change.
        /// </summary>
        TextMeshProUGUI body;
        /// <summary>
        /// Index into Tabs, kept between 0 and Tabs.Length - 1 by Update. Close does not reset it,
        /// so reopening shows the last page viewed.
        /// </summary>
        int page;

        /// <summary>True while the card is up. Read by the Esc menu so that one Esc can close the card
        /// rather than stacking a menu over it.</summary>
        public static bool IsOpen { get; private set; }

        /// <summary>Time.frameCount on which the card last consumed an Esc to close itself, so the Esc
        /// menu does not open on the same press.</summary>
        public static int EscapeConsumedFrame { get; private set; } = -1;

        // Page titles, in the order they are taught; Page() has a case for each.
        static readonly string[] Tabs = { "THIS MATCH", "GETTING IN", "KEYS", "CANNON GUNNER", "ARMIES & SCORING", "SERVER & CHAT" };

        /// <summary>
        /// Hex colours spliced straight into TextMeshPro color tags. Head colours the title and the
        /// section headings made by H, KeyCol the key column made by Row, and Dim the subtitle and
        /// footer.
        /// </summary>
        const string Head = "#FFB84A";
        const string KeyCol = "#FFD37A";
        const string Dim = "#9FB0C0";

        /// <summary>
        /// BeforeSceneLoad runs this once at startup, before any scene object exists, so no scene
        /// needs to contain the card. The attribute needs a static method.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot()
        {
            // Batch-mode runs get no card at all.
            if (instance != null || Application.isBatchMode) return;
            GameObject go = new GameObject("HelpCard");
            // Keeps the card alive across scene changes, so H works in the menus and in every
            // match.
            DontDestroyOnLoad(go);
            // AddComponent runs Awake at once, so the canvas and label exist before the first
            // Update reads root.
            instance = go.AddComponent<HelpCard>();
        }

        void Awake()
        {
            // Top of the overlay stack, so the card is never opened invisibly under another overlay.
            Canvas canvas = WWTheme.MakeCanvas("HelpCardCanvas", 31000);
            // Parented under the persistent object so the canvas survives scene loads with it;
            // false keeps the canvas's own local layout.
            canvas.transform.SetParent(transform, false);
            GraphicRaycaster ray = canvas.GetComponent<GraphicRaycaster>();
            if (ray != null) Destroy(ray);    // clicks pass through to whatever is underneath
            root = canvas.gameObject;

            // A fixed 1560 by 960 plate given the centre anchor and zero offset.
            RectTransform plate = WWTheme.Box(canvas.transform, "Plate", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1560, 960));
            Image plateImg = WWTheme.Backing(plate, new Color(0.02f, 0.03f, 0.04f, 0.92f));
            // The backing takes no pointer hits either, matching the raycaster removed above.
            if (plateImg != null) plateImg.raycastTarget = false;
            Outline outline = plate.gameObject.AddComponent<Outline>();
            outline.effectColor = WWTheme.Brass;
            // The positive x and negative y offset shift the outline copies right and down by 3
            // units, giving the brass edge.
            outline.effectDistance = new Vector2(3, -3);

            // Stretches over the whole plate with a 36-unit inset on the left and right and a
            // 28-unit inset top and bottom, taken from the offsetMin and offsetMax pair.
            RectTransform pad = WWTheme.Rect(plate, "Pad", Vector2.zero, Vector2.one, new Vector2(36, 28), new Vector2(-36, -28));
            // Starts empty; Render fills it when the card opens.
            body = WWTheme.Label(pad, "", 26f, new Color(0.92f, 0.93f, 0.96f), TextAlignmentOptions.TopLeft);
            // Needed because Render's size, b, u, color and pos tags would otherwise show as
            // literal text.
            body.richText = true;
            body.raycastTarget = false;
            body.enableWordWrapping = true;
            body.enableAutoSizing = true;        // the longest pages must still fit the plate
            // With auto-sizing on, TextMeshPro picks a size between these bounds, 17 to 27, so the
            // 26 passed above serves only as a starting value.
            body.fontSizeMin = 17;
            body.fontSizeMax = 27;
            // The card starts hidden; only the H branch in Update shows it.
            root.SetActive(false);
        }

        void Update()
        {
            Keyboard kb = Keyboard.current;
            // With no keyboard the card can be neither opened nor closed this frame.
            if (kb == null) return;

            // Every path inside this block returns, so the opening code further down runs only
            // while the card is closed.
            if (IsOpen)
            {
                if (kb.escapeKey.wasPressedThisFrame)
                {
                    Close();
                    // The frame is recorded after closing so that other code comparing it with
                    // Time.frameCount can ignore this same Esc press.
                    EscapeConsumedFrame = Time.frameCount;
                    return;
                }
                // H closes without recording a frame, since only Esc is read elsewhere for the
                // menu.
                if (kb.hKey.wasPressedThisFrame) { Close(); return; }
                // Pages turn with the arrows or PageUp / PageDown; the number keys jump straight to a page.
                int n = Tabs.Length;
                // Wraps forward: with 6 tabs, page 5 goes to (5 + 1) % 6 = 0.
                if (kb.rightArrowKey.wasPressedThisFrame || kb.pageDownKey.wasPressedThisFrame) { page = (page + 1) % n; Render(); }
                // Adds n before subtracting because C#'s % keeps the sign of a negative operand;
                // from page 0 this gives (0 + 6 - 1) % 6 = 5 instead of -1.
                if (kb.leftArrowKey.wasPressedThisFrame || kb.pageUpKey.wasPressedThisFrame) { page = (page + n - 1) % n; Render(); }
                // Key.Digit1 + i relies on Digit1 to Digit9 being consecutive in the Key enum, and
                // the cap of 9 stops before running past Digit9. With 6 tabs, keys 1 to 6 map to
                // pages 0 to 5. If several keys land in one frame, each one renders and the last
                // one checked wins.
                for (int i = 0; i < n && i < 9; i++)
                    if (kb[Key.Digit1 + i].wasPressedThisFrame) { page = i; Render(); }
                return;
            }

            // Opening needs a press made this very frame, not a held key.
            if (!kb.hKey.wasPressedThisFrame) return;
            // Typing is never interrupted - H is a character someone might be writing.
            if (ChatBox.IsComposing || TypingInField()) return;
            // The flag is set and the canvas shown before Render, so the text goes in as the card
            // appears.
            IsOpen = true;
            root.SetActive(true);
            Render();
        }

        /// <summary>A text box anywhere selected (the server address while joining) owns H outright.</summary>
        static bool TypingInField()
        {
            // With no EventSystem nothing can be selected, so the check comes out false and H
            // opens the card.
            UnityEngine.EventSystems.EventSystem es = UnityEngine.EventSystems.EventSystem.current;
            GameObject sel = es != null ? es.currentSelectedGameObject : null;
            // A field that is selected but not focused does not block H; it takes both the input
            // field component and focus.
            return sel != null && sel.GetComponent<TMP_InputField>() != null && sel.GetComponent<TMP_InputField>().isFocused;
        }

        /// <summary>
        /// Hides the card but keeps both the page index and the last rendered text.
        /// </summary>
        void Close()
        {
            IsOpen = false;
            root.SetActive(false);
        }

        /// <summary>
        /// If the object is disabled or destroyed, IsOpen is cleared so other code is not left
        /// believing the card is up.
        /// </summary>
        void OnDisable() { IsOpen = false; }

        /// <summary>
        /// Rebuilds the full card text from page, so it must run after any change to page.
        /// </summary>
        void Render()
        {
            StringBuilder sb = new StringBuilder();
            // Title line: HELP at 130% size in the heading colour, followed by the dimmed
            // subtitle.
            sb.Append("<size=130%><b><color=").Append(Head).Append(">HELP</color></b></size>   <color=").Append(Dim).Append(">WW Flyers</color>\n");
            // The whole tab strip sits inside one size tag, which is closed after the loop.
            StringBuilder tabs = new StringBuilder("<size=76%>");
            for (int i = 0; i < Tabs.Length; i++)
            {
                // The label number is the index plus one, which matches the digit keys: index 2
                // reads "3 KEYS" and is reached with 3.
                string t = (i + 1).ToString() + " " + Tabs[i];
                // The current page is bold, underlined and white; the others are grey.
                tabs.Append(i == page ? "<b><u><color=#FFFFFF>" + t + "</color></u></b>" : "<color=#7F8E9C>" + t + "</color>");
                // The dot separator goes only between tabs, never after the last one.
                if (i < Tabs.Length - 1) tabs.Append("  <color=#50606E>·</color>  ");
            }
            // Appending the builder copies its text in, then closes the size tag opened in the tab
            // strip.
            sb.Append(tabs).Append("</size>\n\n");
            sb.Append(Page(page));
            // The footer shows the count as page + 1 of Tabs.Length, for example "page 3 of 6"
            // while page is 2.
            sb.Append("\n\n<size=85%><color=").Append(Dim).Append(">← → (or PageUp / PageDown, or a page's number) turn the page")
              .Append("   ·   page ").Append(page + 1).Append(" of ").Append(Tabs.Length)
              .Append("   ·   H or Esc closes</color></size>");
            // The single assignment replaces the whole card, and TextMeshPro re-wraps and re-sizes
            // it to fit the plate.
            body.text = sb.ToString();
        }

        /// <summary>
        /// Builds a bold heading in the Head colour and ends it with a newline, so body text can
        /// follow directly.
        /// </summary>
        static string H(string s) { return "<b><color=" + Head + ">" + s + "</color></b>\n"; }
        /// <summary>
        /// Builds a two-column line: pos moves the description to 28% of the label width, so
        /// descriptions line up whatever the key text's length. Each row ends its own line.
        /// </summary>
        static string Row(string key, string what) { return "<color=" + KeyCol + ">" + key + "</color><pos=28%>" + what + "\n"; }

        /// <summary>
        /// Returns the body for tab index p. Cases 0 to 4 follow the order of Tabs, and default
        /// serves the last tab and any other index, so a new tab needs its own case placed before
        /// default.
        /// </summary>
        static string Page(int p)
        {
            StringBuilder sb = new StringBuilder();
            switch (p)
            {
                case 0:
                    sb.Append(H("TEAM AIR BATTLE"));
                    sb.Append("Two armies fight across no man's land and you fight for one of them - in the air as a pilot, or on the ground behind a field cannon (see CANNON GUNNER). Shoot down aircraft, strafe infantry, bomb tanks and guns. Infantry lob grenades in close fights, shells and bombs leave scorched craters, and when a round ends the winners salute while the camera drifts across the field.\n");
                    sb.Append("First side to 4000 points - or the higher score when the 10:00 clock runs out - wins.\n\n");

                    sb.Append(H("ESC MENU"));
                    sb.Append("ENTER GAME to fly (when you are spectating)  ·  SPECTATE to watch  ·  LEAVE GAME  ·  QUIT TO DESKTOP\n");
                    sb.Append("SOUND and MUSIC sliders  ·  MUTE MUSIC  ·  SHOW PLAYER NAMES  ·  INVERT DIVE / CLIMB\n\n");

                    sb.Append(H("FLYING YOUR PLANE"));
                    sb.Append(Row("Mouse  or  W A S D", "Steer (forward / W = dive, back / S = climb; invertible in the Esc menu)"));
                    sb.Append(Row("Shift / Ctrl",       "More / less throttle"));
                    sb.Append(Row("Q / E",              "Rudder"));
                    sb.Append(Row("Left Mouse / Space", "Machine guns"));
                    sb.Append(Row("Right Mouse / B",    "Drop a bomb (it falls forward of where you let go - release early, and listen for the whistle). Your belly must face the ground: no bombs while inverted or on your side"));
                    sb.Append(Row("Z",                  "Switch between the view from behind and the cockpit"));
                    sb.Append(Row("Mouse wheel",        "Zoom the view in and out"));
                    sb.Append("\n");
                    sb.Append(H("MINIMAP"));
                    sb.Append("Yellow triangle = you  ·  blue = your side  ·  red = the enemy. Big squares are aircraft and armour, dots are infantry.\n");
                    break;

                // Body of the second tab, GETTING IN.
                case 1:
                    sb.Append(H("THE MAIN MENU"));
                    sb.Append(Row("Single Player",  "You against the enemy air force and army, with bots on both sides."));
                    sb.Append(Row("Host Game",      "Run a game for friends on your own machine (UDP port 7778). Set friendly fire here."));
                    sb.Append(Row("Join Game",      "Type a name and a server address, e.g. flyers-server.example. The public server is always running."));
                    sb.Append("\n");
                    sb.Append(H("CHOOSING A PLANE"));
                    sb.Append("Pick ALLIES or AXIS, then an aircraft - the preview turns and the bars compare speed, agility, armour and bomb load. ENTER BATTLE / TAKE OFF to fly.\n");
                    sb.Append("Prefer the guns? Click the ROLE button to switch from PILOT to CANNON GUNNER (the plane list is replaced by the cannon) - it works in single player and online.\n\n");
                    sb.Append(H("ONCE YOU ARE IN"));
                    sb.Append("Joining a game that is already running drops you in as a SPECTATOR. Press ESC, then ENTER GAME, choose a side and aircraft, and you are in.\n");
                    sb.Append("Shot down? You respawn after a few seconds. Choosing SPECTATE takes effect straight away, and if you are watching when a battle ends you start the next one watching.\n");
                    sb.Append("F11 or Alt+Enter switches between full screen and a window.\n");
                    break;

                // Body of the KEYS tab: the same key rows grouped by role.
                case 2:
                    sb.Append(H("IN THE COCKPIT"));
                    sb.Append(Row("Mouse / W A S D / stick", "Steer"));
                    sb.Append(Row("Shift / Ctrl / right stick", "Throttle"));
                    sb.Append(Row("Q / E",               "Rudder"));
                    sb.Append(Row("Left Mouse / Space / R trigger", "Guns"));
                    sb.Append(Row("Right Mouse / B / A or B pad",  "Bomb"));
                    sb.Append(Row("Z (or C)",            "Behind / cockpit view"));
                    sb.Append(Row("Mouse wheel",         "Zoom in and out - zooming in on open ground also drops the camera down to soldier level"));
                    sb.Append("\n");
                    sb.Append(H("ON THE CANNON"));
                    sb.Append(Row("Mouse / W A S D / stick", "Traverse and elevate (Shift = fine)"));
                    sb.Append(Row("Left Mouse / Space / R trigger", "Fire"));
                    sb.Append(Row("Right Mouse / C / B pad", "Back to the cannon from the shell camera"));
                    sb.Append("\n");
                    sb.Append(H("SPECTATING"));
                    sb.Append(Row("F",                   "Follow a player - the best score first, then the next each press"));
                    sb.Append(Row("Esc",                 "Stop following (free camera); press Esc again for the menu"));
                    sb.Append(Row("W A S D",             "Fly the camera around (Shift = faster)"));
                    sb.Append(Row("Space / Ctrl",        "Optional: fly the camera straight up / down"));
                    sb.Append(Row("Pad: left stick / right stick", "Pan / look; right and left triggers zoom in and out"));
                    sb.Append(Row("Pad: A / B",          "Follow the next player / back to the free camera"));
                    sb.Append(Row("Drag Left Mouse",     "Look around"));
                    sb.Append(Row("Mouse wheel",         "Zoom in and out - zooming in on open ground also drops the camera down to soldier level"));
                    sb.Append("\n");
                    sb.Append(H("ANY TIME"));
                    sb.Append(Row("Tab (hold)",          "Scoreboard"));
                    sb.Append(Row("Y",                   "Chat (Enter sends, Esc cancels, Tab completes an @name)"));
                    sb.Append(Row("H",                   "This card"));
                    sb.Append(Row("Esc",                 "Menu"));
                    sb.Append(Row("F11 / Alt+Enter",     "Full screen / window"));
                    break;

                // Body of the CANNON GUNNER tab.
                case 3:
                    sb.Append(H("CANNON GUNNER"));
                    sb.Append("Choose ROLE: CANNON GUNNER on the side screen (single player, host or join) and you man a field cannon on your side's artillery line instead of flying. Your kills score for your side like anyone's. If your cannon is destroyed you respawn at a fresh one after a few seconds.\n\n");
                    sb.Append(H("AIMING AND FIRING"));
                    sb.Append(Row("Mouse / W A S D / arrows", "Traverse left-right and raise or lower the barrel (Shift = fine aim)"));
                    sb.Append(Row("Left stick / D-pad",  "The same on a gamepad"));
                    sb.Append(Row("Left Mouse / Space",  "Fire (R trigger or A on a gamepad). The cannon reloads for 4 seconds"));
                    sb.Append(Row("Right Mouse / C",     "Leave the shell camera and go back to the cannon (B on a gamepad)"));
                    sb.Append(Row("Scroll wheel / Z X",  "Zoom the view in on far targets (the aim gets finer as you zoom in)"));
                    sb.Append(Row("V / Y on a gamepad",  "Raise the binoculars (range finder); press again to lower them"));
                    sb.Append("\n");
                    sb.Append(H("BINOCULARS AND RANGE FINDING"));
                    sb.Append("Press V and the view changes to a pair of binoculars. Look around with the mouse (or arrow keys / left stick), zoom with the scroll wheel or W and S, and hold Shift for fine movement. The cannon stays where it is and cannot fire while you look.\n");
                    sb.Append("If the cross-hair is on a soldier, tank or gun, the cannon tracks how fast it is walking and leads the shot (the readout shows LEAD); hold the cross-hair on it for a second before firing. Aircraft can be locked and shot at too: the cannon leads them for their speed and height, and a shell bursts when it passes within about 16 m of an enemy plane, so a close shot is enough. Whatever sits under the cross-hair is measured: RANGE in metres from your cannon, and its BEARING in degrees left (-) or right (+) of where the barrel points. CLICK (or Space) and the cannon lays itself on that heading and range and fires, switching to the shell camera. Nudge the shot first with Q (shorter) and E (longer), 25 m a press or 5 m with Shift, and R resets the trim. You can still aim by hand any time: the barrel stays where it was laid, so lower the binoculars (V, right-click or C) and fine-tune with the normal aim controls. Binocular look is deliberately slow and gets finer as you zoom in; if the cannon is still reloading, the click only lays the barrel.\n\n");
                    sb.Append(H("THE SHELL CAMERA"));
                    sb.Append("Fire and the camera rides your shell all the way down, then stays at the crater for a few seconds so you can see what it hit. You can keep aiming the next shot meanwhile; firing again follows the new shell.\n\n");
                    sb.Append(H("HITTING THINGS"));
                    sb.Append("The yellow arc shows where the shot will land, and the panel shows traverse, elevation, range and reload. The shell has a fixed power, so range comes from elevation: about 1700 m at 45 degrees. The barrel moves 5 to 80 degrees up and 85 degrees either side of straight ahead.\n");
                    sb.Append("A shell's blast kills every soldier within about 26 m and hurts tanks, guns and aircraft near it - lead moving targets, since a shell takes many seconds to land. Enemy tanks and guns will shoot back at your cannon.\n");
                    break;

                // Body of the ARMIES & SCORING tab; the points listed are plain text, not read
                // from any scoring code.
                case 4:
                    sb.Append(H("SCORING"));
                    sb.Append(Row("Enemy aircraft", "100"));
                    sb.Append(Row("Tank", "150"));
                    sb.Append(Row("Artillery gun", "120"));
                    sb.Append(Row("Infantry", "10"));
                    sb.Append(Row("A friendly (friendly fire on)", "-5"));
                    sb.Append("\n");
                    sb.Append(H("THE ARMIES"));
                    sb.Append("Infantry advance toward the enemy trench and fight where they meet. Tanks creep forward and shell infantry clusters - and each other. Artillery never moves and never respawns; it prefers tanks and guns.\n");
                    sb.Append("A shell kills every soldier in its blast and throws them into the air. Plane bombs, tank shells and artillery shells each have their own explosion.\n\n");
                    sb.Append(H("AIRCRAFT"));
                    sb.Append("Planes smoke more and more as they are hit, then burn, then go down. Tanks do the same before a huge explosion. Two aircraft that touch are both destroyed.\n");
                    sb.Append("Bot pilots hunt planes, strafe, and bomb tanks and guns - the same rules as you.\n");
                    sb.Append("Leave the battlefield and you have a few seconds to turn back before you are shot down.\n");
                    break;

                // Body of the last tab, SERVER & CHAT.
                default:
                    sb.Append(H("THE PUBLIC SERVER"));
                    sb.Append("flyers-server.example (port 7778). Join any time; bots fill the empty seats, so there is always a fight. Up to the server's team size per side.\n\n");
                    sb.Append(H("CHAT"));
                    sb.Append("Y opens chat anywhere in a match or the lobby. Messages fade slowly. @name talks to one player and their screen shows it in gold. Bot pilots trash-talk and answer back.\n\n");
                    sb.Append(H("HOSTING YOUR OWN"));
                    sb.Append("Host Game opens a lobby; friends join with your IP address (open UDP 7778). For a dedicated server run WWFlyers.exe -batchmode -nographics -server and edit server.cfg (team size, match length, score limit, friendly fire).\n\n");
                    sb.Append(H("UPDATES"));
                    sb.Append("The game checks for a newer version when it starts and before you join a server, and updates itself with one click.\n");
                    sb.Append("Quick start guide and installers: flyers-server.example/wwflyers\n");
                    break;
            }
            return sb.ToString();
        }
    }
}
