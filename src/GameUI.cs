/*
 * Builds and runs every screen of the game's interface in code under one canvas: title, host,
 * join, connecting, side and aircraft select, battle HUD, Tab scoreboard, end of round and
 * pause/options. Start builds each page once into its own root GameObject and subscribes to
 * BattleStats and NetSession events. It then shows the title, or jumps to a page named by
 * command-line arguments. Update acts as a per-frame state machine over MatchManager.I and
 * NetSession.I: it decides which roots are active, routes Esc and pad Start, and redraws HUD text.
 * The chosen side, plane, role and spectate flag live here and reach the lobby or the local record
 * through PushChoice.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// All menus and in battle HUD. Everything builds in code, nothing to wire up
    /// in the editor, the whole UI is this one screen.
    /// </summary>
    public class GameUI : MonoBehaviour
    {
        /// <summary>
        /// Buttons for the current side's aircraft, in the same order as
        /// PlaneCatalog.I.ForTeam(selTeam), so selPlane indexes both this list and that array.
        /// RebuildPlanes destroys and recreates them whenever the side changes.
        /// </summary>
        readonly List<Button> planeButtons = new List<Button>();
        /// <summary>
        /// Slots 0 and 1 sit on the select page itself, but slot 2 is parented to lobbyExtras, so
        /// it only appears in network games. RefreshMode skips any slot that is still null.
        /// </summary>
        Button[] modeBtn = new Button[3];          // pilot / cannon gunner / spectate
        /// <summary>
        /// The four stat bars on the description panel. RefreshSelection sets each fill's
        /// anchorMax.x to a 0..1 value, so the bar's width is that fraction of its track. Index
        /// order matches statLabel and statValue: speed, agility, armour, bombs for a plane, or
        /// reach, rate of fire, armour, blast for the cannon.
        /// </summary>
        readonly RectTransform[] statFill = new RectTransform[4];
        readonly TMP_Text[] statLabel = new TMP_Text[4];
        readonly TextMeshProUGUI[] statValue = new TextMeshProUGUI[4];
        /// <summary>
        /// The side picked on the select page. OpenSelect reseeds it from the local player's
        /// record, or Allies when there is none.
        /// </summary>
        Team selTeam = Team.Allies;

        // canvas and windows
        Canvas canvas;
        /// <summary>
        /// One root per page. HideAll switches off all nine, and Update switches each one back on
        /// according to match and network state.
        /// </summary>
        GameObject titleRoot, hostRoot, joinRoot, selectRoot, hudRoot, scoreRoot,
                   endRoot, connectingRoot, pauseRoot;

        // HUD parts
        TextMeshProUGUI scoreBar, flightText, feedText, centreText, scoreText, endText, descText,
                        hintText, playersText, joinError, connectingText, specText, followText, selHeader;
        /// <summary>
        /// The crosshair is moved in screen space every HUD frame. The flight panel is hidden while
        /// spectating or manning a cannon.
        /// </summary>
        RectTransform crosshair, flightPanel;

        // selection page
        RectTransform lobbyExtras, optionsPanel;
        /// <summary>
        /// The friendly fire checkbox on the select page. OpenSelect shows it only when playing
        /// standalone or hosting.
        /// </summary>
        GameObject ffSelCheck;
        TextMeshProUGUI sfxPctSel, musicPctSel;
        Slider sfxSel, musicSel;
        Button startBtn, specBtn, backBtn, ffSelBtn, ffHostBtn, pauseSpecBtn, pauseLeaveBtn,
               invSelBtn, dispPauseBtn;
        Slider musicSlider, sfxSlider;
        PlayerRole selRole;
        /// <summary>
        /// RefreshMode only highlights spectate in network modes, so a leftover true value has no
        /// visible effect in single player.
        /// </summary>
        bool selSpectate;   // wait to spectate instead of playing

        /// <summary>
        /// Key hint line shown along the bottom of the HUD while flying. Update blanks it for
        /// spectators and gunners.
        /// </summary>
        const string FlyHint = "Mouse / WASD fly  -  Shift/Ctrl throttle  -  LMB guns  -  RMB bomb  -  Z camera  -  Tab scores  -  Y chat  -  H help  -  Esc menu";
        /// <summary>
        /// Start loads this from PlayerPrefs "ww_name", and both join paths write it back. It
        /// prefills the host and join name fields.
        /// </summary>
        string savedName = "Pilot";
        /// <summary>
        /// The side used by -autoenter. Start switches it to Central when the -team argument starts
        /// with "c" or "ax".
        /// </summary>
        Team autoTeam = Team.Allies;
        /// <summary>
        /// Lets the select page appear during a live round in network games. EnterGameFromPause
        /// sets it. It is cleared by take off, Back, picking spectate mid-battle, or Update once
        /// the local player is in battle.
        /// </summary>
        bool pickOpen;

        // plane preview
        PlanePreview preview;
        /// <summary>
        /// Shows the PlanePreview render texture. Raycasts are off, so it never swallows clicks
        /// meant for the panel.
        /// </summary>
        RawImage previewImg;
        TextMeshProUGUI planeTitle, planeBlurb;
        TMP_InputField hostName, joinName, joinIp;
        RectTransform planeListRoot;
        int selPlane;

        /// <summary>
        /// wasSpectating mirrors IsSpectating while a round plays. carrySpectate copies it while
        /// the round shows as ended and is cleared in the lobby. OpenSelect reads carrySpectate
        /// when choosing whether to preselect spectate.
        /// </summary>
        bool wasSpectating, carrySpectate;
        // -autoenter arg means go to battle the moment we connect
        bool autoEnter;
        /// <summary>
        /// Time.time when a client connection attempt began. Update abandons the attempt once more
        /// than 10 seconds have passed.
        /// </summary>
        float connectStart;
        /// <summary>
        /// Unscaled time of the next controller scan in UpdateControllerText.
        /// </summary>
        float padTextAt;
        TextMeshProUGUI controllerText;

        // scoring pop-up state
        readonly List<FeedLine> feed = new List<FeedLine>();
        string popLabel = "";
        int popPts;
        int popCount;
        /// <summary>
        /// Starting far in the past makes the popup age well over its 2.2 second lifetime, so the
        /// popup is blank until the first local score.
        /// </summary>
        float popAt = -99f;
        TextMeshProUGUI popupText;

        Button enterGameBtn, quitPauseBtn;
        TextMeshProUGUI pauseHint, sfxPct, musicPct;
        RectTransform pauseWindow;
        GameObject ffCheckObj;
        /// <summary>
        /// The refresh action of every checkbox made by MakeCheck, on both the pause window and the
        /// select options panel. Running them all keeps the two copies of each toggle in step after
        /// any change.
        /// </summary>
        readonly List<System.Action> pauseChecks = new List<System.Action>();
        const string PauseHintSpectating = "You are spectating - click ENTER GAME to play, or ESC to keep watching";
        /// <summary>
        /// ClosePause clears this flag. Update auto-closes the pause page when the HUD goes away
        /// only if this is false, so a menu-side options page survives.
        /// </summary>
        bool menuPause;   // opened the in-game options (no battle running)

        // scoreboard pages
        TextMeshProUGUI sbTitle, sbFoot;
        /// <summary>
        /// Index 0 is the viewer's side column and index 1 the enemy column, as DrawScoreboard
        /// fills them.
        /// </summary>
        readonly TextMeshProUGUI[] sbHead = new TextMeshProUGUI[2];
        readonly TextMeshProUGUI[] sbName = new TextMeshProUGUI[2];
        readonly TextMeshProUGUI[] sbKills = new TextMeshProUGUI[2];
        readonly TextMeshProUGUI[] sbDeaths = new TextMeshProUGUI[2];
        readonly TextMeshProUGUI[] sbScore = new TextMeshProUGUI[2];

        public static bool ChatOpen => ChatBox.IsComposing;
        public static bool MenuUp { get; private set; }
        public static bool PauseOpen { get; private set; }
        /// <summary>
        /// True while a chat message is being typed or the pause page is open, for other code to
        /// check before acting on input.
        /// </summary>
        public static bool UiBlocking => ChatOpen || PauseOpen;
        /// <summary>
        /// False when there is no EventSystem, otherwise Unity's check for whether the pointer is
        /// over a UI object.
        /// </summary>
        public static bool PointerOverUI => EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        /// <summary>
        /// One kill feed entry. time is Time.time at arrival and drives the seven second expiry in
        /// Update.
        /// </summary>
        struct FeedLine
        {
            public string text;
            public Team team;
            public float time;
        }

        /// <summary>
        /// Sets up shared systems, builds every page, subscribes to events, and then chooses the
        /// first screen from command-line arguments.
        /// </summary>
        void Start()
        {
            // The saved pilot name, with "Pilot" when none is stored. It is used to prefill the
            // host and join fields built below.
            savedName = PlayerPrefs.GetString("ww_name", "Pilot");
            DisplayMode.Apply();
            GameAudio.Apply();
            // Creates a MusicManager only when the scene has none.
            if (FindObjectOfType<MusicManager>() == null) new GameObject("Music").AddComponent<MusicManager>();
            // OpenPause can leave Time.timeScale at 0 in single player, so both values are reset
            // here and the UI never starts paused or frozen.
            PauseOpen = false;
            Time.timeScale = 1f;
            MatchRules.LoadPreferences();
            // All pages below are built on this canvas. Each Build call must come before HideAll
            // and before any event can fire, since those touch the page roots and labels.
            canvas = WWTheme.MakeCanvas("GameUI", 10);
            ChatBox.Create();
            BuildTitle();
            BuildHost();
            BuildJoin();
            BuildSelect();
            BuildHud();
            BuildScoreboard();
            BuildEnd();
            BuildConnecting();
            BuildPause();
            // A bottom-left note listing detected controllers. UpdateControllerText shows it only
            // while the HUD is hidden.
            controllerText = WWTheme.Box(canvas.transform, "Pad", new Vector2(0, 0), new Vector2(20, 46), new Vector2(1000, 34))
                .Label("", 22, WWTheme.ParchmentDark, TextAlignmentOptions.Left);

            // Each subscription here is removed in OnDestroy.
            BattleStats.Feed += OnFeed;
            BattleStats.LocalScored += OnLocalScored;
            NetSession.LobbyChanged += OnLobbyChanged;
            NetSession.ClientConnectionLost += OnConnectionLost;

            HideAll();
            // A command-line server has no player, so the canvas is switched off. Update also
            // returns early for this case.
            if (NetSession.CommandLineServer)
            {
                canvas.enabled = false;
                return;
            }
            titleRoot.SetActive(true);

            // boot straight onto a screen
            string page = NetSession.ArgValue("-uipage");
            if (page == "host") { titleRoot.SetActive(false); hostRoot.SetActive(true); }
            else if (page == "join") { titleRoot.SetActive(false); joinRoot.SetActive(true); }
            else if (page == "select") { titleRoot.SetActive(false); OpenSelect(false); }

            // -join fills the join page and presses Connect on the user's behalf. -name overrides
            // the saved name, and -autoenter makes Update send the player into battle once
            // connected.
            string joinIpAddr = NetSession.ArgValue("-join");
            if (joinIpAddr != null)
            {
                joinName.text = NetSession.ArgValue("-name") ?? savedName;
                joinIp.text = joinIpAddr;
                autoEnter = NetSession.HasArg("-autoenter");
                // Case-insensitive prefix test: "-team central" or "-team Axis" picks Central.
                // Anything else, or a missing argument (read as an empty string), keeps Allies.
                if ((NetSession.ArgValue("-team") ?? "").ToLower().StartsWith("c") ||
                    (NetSession.ArgValue("-team") ?? "").ToLower().StartsWith("ax"))
                    autoTeam = Team.Central;
                titleRoot.SetActive(false);
                OnJoinGo();
            }
        }

        void OnDestroy()
        {
            BattleStats.Feed -= OnFeed;
            BattleStats.LocalScored -= OnLocalScored;
            NetSession.LobbyChanged -= OnLobbyChanged;
            NetSession.ClientConnectionLost -= OnConnectionLost;
        }
        /// <summary>
        /// Appends the line with its arrival time. A seventh line pushes out the oldest, so at most
        /// six are held.
        /// </summary>
        void OnFeed(string msg, Team t) { feed.Add(new FeedLine { text = msg, team = t, time = Time.time }); if (feed.Count > 6) feed.RemoveAt(0); }
        /// <summary>
        /// Stacks repeats into one popup. For example, two "Kill" events worth 100 each, 1.0 s
        /// apart, give popPts 200 and popCount 2, shown as "+200 Kill x2". Because popAt moves on
        /// each event, the 1.4 s window is measured from the latest one, and a different label
        /// restarts the count.
        /// </summary>
        void OnLocalScored(string label, int pts)
        {
            if (label == popLabel && Time.time - popAt < 1.4f) { popPts += pts; popCount++; }
            else { popLabel = label; popPts = pts; popCount = 1; }
            popAt = Time.time;
        }
        void OnLobbyChanged() { RefreshPlayers(); }
        /// <summary>
        /// The join page is where the reason appears, since it holds the only error label.
        /// </summary>
        void OnConnectionLost(string reason) { joinError.text = reason; HideAll(); joinRoot.SetActive(true); }

        /// <summary>
        /// Deactivates every page root. It needs all of them built first.
        /// </summary>
        void HideAll()
        {
            foreach (var g in new[] { titleRoot, hostRoot, joinRoot, selectRoot, hudRoot, scoreRoot, endRoot, connectingRoot, pauseRoot })
                g.SetActive(false);
        }

        // ---------------------------------------------------------------- title

        void BuildTitle()
        {
            titleRoot = canvas.transform.Img("Title", new Color(0.05f, 0.04f, 0.03f, 0.45f)).gameObject;
            var logo = titleRoot.transform.Box("Name", new Vector2(0.5f, 1), new Vector2(0, -110), new Vector2(1500, 170));
            logo.Label("WW FLYERS", 140, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);
            var sub = titleRoot.transform.Box("Sub", new Vector2(0.5f, 1), new Vector2(0, -285), new Vector2(1500, 60));
            sub.Label("ARCADE AIR COMBAT OF THE GREAT WAR", 38, WWTheme.Brass, TextAlignmentOptions.Center);

            string[] labels = { "Single Player", "Host Game", "Join Game", "Quit" };
            for (int i = 0; i < labels.Length; i++)
            {
                // A per-iteration copy, so each button's lambda passes its own index rather than
                // the loop variable's final value.
                int idx = i;
                // Buttons stack downward 95 px apart: y is 40, -55, -150 and -245 for the four
                // entries.
                var r = titleRoot.transform.Box("B" + i, new Vector2(0.5f, 0.5f), new Vector2(0, 40 - i * 95), new Vector2(460, 76));
                r.MakeButton(labels[i], 36, () => OnTitle(idx));
            }
            var ver = titleRoot.transform.Box("Ver", new Vector2(0, 0), new Vector2(20, 14), new Vector2(700, 30));
            ver.Label(BuildInfo.Text() + "   -   Windows / macOS", 22, WWTheme.ParchmentDark, TextAlignmentOptions.Left);
        }

        /// <summary>
        /// Index 0 opens single-player select, 1 the host page, 2 the join page with any old error
        /// cleared. Any other index quits.
        /// </summary>
        void OnTitle(int i)
        {
            if (i == 0) { titleRoot.SetActive(false); OpenSelect(false); }
            else if (i == 1) { titleRoot.SetActive(false); hostRoot.SetActive(true); }
            else if (i == 2) { titleRoot.SetActive(false); joinError.text = ""; joinRoot.SetActive(true); }
            else Application.Quit();
        }

        // ---------------------------------------------------------------- host

        void BuildHost()
        {
            hostRoot = canvas.transform.Img("Host", new Color(0.05f, 0.04f, 0.03f, 0.6f)).gameObject;
            Heading(hostRoot.transform, "HOST A GAME");
            Caption(hostRoot.transform, "Your name", 130);
            hostName = Field(hostRoot.transform, "Pilot name", savedName, 130);
            var note = hostRoot.transform.Box("Note", new Vector2(0.5f, 0.5f), new Vector2(0, 20), new Vector2(940, 96));
            // Plain text on the page. The port it names is not read from NetSession.Port here.
            note.Label("Friends join with your IP address on UDP port 7778. Bots fill the empty seats.",
                28, WWTheme.ParchmentDark, TextAlignmentOptions.Center);
            var ff = hostRoot.transform.Box("FF", new Vector2(0.5f, 0.5f), new Vector2(0, -80), new Vector2(560, 70));
            // Starts with no text. RefreshFFTexts on the next line writes the current ON/OFF
            // state.
            ffHostBtn = ff.MakeButton("", 32, ToggleFriendlyFire);
            RefreshFFTexts();

            var back = hostRoot.transform.Box("Back", new Vector2(0.5f, 0.5f), new Vector2(-210, -210), new Vector2(380, 84));
            back.MakeButton("BACK", 38, () => { hostRoot.SetActive(false); titleRoot.SetActive(true); });
            var go = hostRoot.transform.Box("Go", new Vector2(0.5f, 0.5f), new Vector2(210, -210), new Vector2(380, 84));
            go.MakeButton("OPEN LOBBY", 38, OnHostGo, new Color(0.82f, 0.7f, 0.3f));
        }

        void BuildJoin()
        {
            joinRoot = canvas.transform.Img("Join", new Color(0.05f, 0.04f, 0.03f, 0.6f)).gameObject;
            Heading(joinRoot.transform, "JOIN A GAME");
            Caption(joinRoot.transform, "Your name", 130);
            joinName = Field(joinRoot.transform, "Pilot name", savedName, 130);
            Caption(joinRoot.transform, "Server address", -10);
            // Prefilled with the last address DoJoin saved under "ww_ip".
            joinIp = Field(joinRoot.transform, "game-server.example  or  host:port", PlayerPrefs.GetString("ww_ip", "game-server.example"), -10);
            var err = joinRoot.transform.Box("Err", new Vector2(0.5f, 0.5f), new Vector2(0, -110), new Vector2(1100, 56));
            // Shared error line. It also shows host start failures from OnHostGo and reasons from
            // OnConnectionLost.
            joinError = err.Label("", 30, new Color(0.95f, 0.5f, 0.4f));

            var back = joinRoot.transform.Box("Back", new Vector2(0.5f, 0.5f), new Vector2(-210, -220), new Vector2(380, 84));
            back.MakeButton("BACK", 38, () => { joinRoot.SetActive(false); titleRoot.SetActive(true); });
            var go = joinRoot.transform.Box("Go", new Vector2(0.5f, 0.5f), new Vector2(210, -220), new Vector2(380, 84));
            go.MakeButton("CONNECT", 38, OnJoinGo, new Color(0.82f, 0.7f, 0.3f));
        }

        void BuildConnecting()
        {
            connectingRoot = canvas.transform.Img("Connecting", new Color(0.05f, 0.04f, 0.03f, 0.7f)).gameObject;
            var t = connectingRoot.transform.Box("T", new Vector2(0.5f, 0.5f), new Vector2(0, 20), new Vector2(1200, 120));
            connectingText = t.Label("Connecting...", 54, WWTheme.Parchment);
            var c = connectingRoot.transform.Box("Cancel", new Vector2(0.5f, 0.5f), new Vector2(0, -130), new Vector2(380, 80));
            // Stops the network session and hands control back to MatchManager's menu path. The
            // Update time-out follows the same path.
            c.MakeButton("CANCEL", 36, () => { NetSession.I.Stop(); MatchManager.I.BackToMenu(); });
        }

        void Heading(Transform p, string text)
        {
            p.Box("H", new Vector2(0.5f, 1), new Vector2(0, -100), new Vector2(1400, 120))
                .Label(text, 80, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);
        }

        /// <summary>
        /// Places a label 56 px above a field built at the same y. For example, Caption at 130 sits
        /// at 186, over Field at 130.
        /// </summary>
        void Caption(Transform p, string text, float y)
        {
            p.Box("Cap", new Vector2(0.5f, 0.5f), new Vector2(0, y + 56), new Vector2(700, 40))
                .Label(text, 28, WWTheme.Brass, TextAlignmentOptions.Left);
        }

        /// <summary>
        /// A 700 px wide input centred horizontally at height y, prefilled with initial.
        /// </summary>
        TMP_InputField Field(Transform p, string placeholder, string initial, float y)
        {
            var r = p.Box("F", new Vector2(0.5f, 0.5f), new Vector2(0, y), new Vector2(700, 66));
            return r.MakeInput(placeholder, initial);
        }

        /// <summary>
        /// Cleans and saves the name before hosting. On failure it switches to the join page,
        /// because that page carries the error label.
        /// </summary>
        void OnHostGo()
        {
            string name = CleanName(hostName.text);
            PlayerPrefs.SetString("ww_name", name);
            savedName = name;
            if (!NetSession.I.StartHost(name))
            {
                hostRoot.SetActive(false);
                joinError.text = NetSession.I.LastError;
                joinRoot.SetActive(true);
                return;
            }
            hostRoot.SetActive(false);
            // Hosting goes straight to the select page in lobby mode. No connecting page is needed
            // for the local host.
            OpenSelect(net: true);
        }

        void OnJoinGo()
        {
            // When InterceptJoin returns true this method stops, leaving DoJoin, passed in as a
            // delegate, with that checker.
            if (UpdateChecker.InterceptJoin(DoJoin)) return;   // hold on, they are told to update
            DoJoin();
        }

        /// <summary>
        /// Saves name and address, splits an optional port, starts the client, and moves to the
        /// connecting page that Update watches.
        /// </summary>
        void DoJoin()
        {
            string name = CleanName(joinName.text);
            PlayerPrefs.SetString("ww_name", name);
            savedName = name;
            string addr = joinIp.text.Trim();
            // An empty address falls back to the loopback address, and that fallback is what gets
            // saved.
            if (addr.Length == 0) addr = "127.0.0.1";
            PlayerPrefs.SetString("ww_ip", addr);

            ushort port = NetSession.Port;
            int colon = addr.LastIndexOf(':');
            if (colon > 0 && ushort.TryParse(addr.Substring(colon + 1), out ushort p))
            {
                port = p;
                addr = addr.Substring(0, colon);
            }
            joinError.text = "";
            // On failure the player stays on the join page with the error shown.
            if (!NetSession.I.StartClient(addr, name, port))
            {
                joinError.text = NetSession.I.LastError;
                return;
            }
            joinRoot.SetActive(false);
            connectingRoot.SetActive(true);
            // Starts the 10 second connection time-out that Update checks.
            connectStart = Time.time;
            connectingText.text = "Connecting to " + addr + "...";
        }

        /// <summary>
        /// Blank or whitespace-only input becomes "Pilot". Otherwise the name is trimmed and cut to
        /// 18 characters, so "  Red Baron  " becomes "Red Baron".
        /// </summary>
        static string CleanName(string s)
        {
            s = string.IsNullOrWhiteSpace(s) ? "Pilot" : s.Trim();
            return s.Length > 18 ? s.Substring(0, 18) : s;
        }

        // ---------------------------------------------------------------- select

        void BuildSelect()
        {
            // Builds the select page. The mode column sits on the left, then the aircraft list,
            // then the description and preview panel, and the lobby list and options panel on the
            // right edge.
            selectRoot = canvas.transform.Img("Select", new Color(0.05f, 0.04f, 0.03f, 0.55f)).gameObject;

            // heading
            var h = selectRoot.transform.Box("H", new Vector2(0.5f, 1), new Vector2(0, -50), new Vector2(1200, 90));
            selHeader = h.Label("CHOOSE YOUR SIDE AND AIRCRAFT", 52, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);

            // team buttons centre top, with a roomy gap so they read as two choices
            var ta = new Vector2(0f, 1f); var tb = new Vector2(1f, 1f);
            // Both team buttons anchor to the top-left corner. Their x positions 444 and 976 with
            // width 508 leave a gap between the two.
            var alliesBtn = selectRoot.transform.Box("Allies", ta, new Vector2(444, -170), new Vector2(508, 84));
            alliesBtn.MakeButton("ALLIES", 40, () => PickTeam(Team.Allies), new Color(0.55f, 0.68f, 0.95f));
            var central = selectRoot.transform.Box("Central", ta, new Vector2(976, -170), new Vector2(508, 84));
            central.MakeButton("AXIS", 40, () => PickTeam(Team.Central), new Color(0.93f, 0.55f, 0.5f));

            // how you want to play: a pilot, cannon gunner or spectate, down the side edge
            var modeHead = selectRoot.transform.Box("ModeLbl", ta, new Vector2(40, -120), new Vector2(380, 40));
            modeHead.Label("CHOOSE HOW YOU FIGHT", 24, WWTheme.Brass, TextAlignmentOptions.Left, FontStyles.Bold);
            // Choosing pilot or gunner clears any spectate choice, redraws, and pushes the pick to
            // the lobby in network games.
            modeBtn[0] = selectRoot.transform.Box("ModePilot", ta, new Vector2(40, -170), new Vector2(380, 130))
                .MakeButton("", 34, () => { selRole = PlayerRole.Pilot; selSpectate = false; RefreshRole(); PushChoice(); });
            modeBtn[1] = selectRoot.transform.Box("ModeGun", ta, new Vector2(40, -312), new Vector2(380, 130))
                .MakeButton("", 34, () => { selRole = PlayerRole.Gunner; selSpectate = false; RefreshRole(); PushChoice(); });

            // aircraft list, sits between the buttons and the preview. Hidden when cannon gunner
            // is picked
            float listTop = -300f;
            // Its children are rebuilt by RebuildPlanes. RefreshRole hides the whole list for
            // gunners.
            planeListRoot = selectRoot.transform.Box("Planes", ta, new Vector2(444, listTop), new Vector2(460, 480));

            // description on the right
            var desc = selectRoot.transform.Box("Desc", ta, new Vector2(924, -300), new Vector2(560, 590));
            desc.Backing(WWTheme.Panel);
            // 3D preview of the chosen aircraft, drawn to a texture
            preview = new GameObject("PlanePreview").AddComponent<PlanePreview>();
            var previewRect = desc.Box("Preview", new Vector2(0.5f, 1f), new Vector2(0, -10), new Vector2(540, 225));
            previewImg = previewRect.gameObject.AddComponent<RawImage>();
            previewImg.texture = preview.Texture;
            previewImg.raycastTarget = false;
            planeTitle = desc.Box("Title", new Vector2(0.5f, 1), new Vector2(0, -240), new Vector2(520, 52))
                .Label("", 40, WWTheme.Parchment, TextAlignmentOptions.Left, FontStyles.Bold);
            planeBlurb = desc.Box("Blurb", new Vector2(0.5f, 1), new Vector2(0, -296), new Vector2(520, 72))
                .Label("", 26, WWTheme.Parchment, TextAlignmentOptions.TopLeft);
            string[] statNames = { "Top speed", "Agility", "Armour", "Bombs" };
            for (int s = 0; s < 4; s++)
            {
                // Rows are 46 px apart: y is -388, -434, -480 and -526. Each bar sits 8 px lower
                // than its label's top to centre it on the row.
                float y = -388 - s * 46;
                statLabel[s] = desc.Box("SL" + s, new Vector2(0, 1), new Vector2(24, y), new Vector2(180, 36))
                    .Label(statNames[s], 28, WWTheme.Parchment, TextAlignmentOptions.Left);
                var bar = desc.Box("SB" + s, new Vector2(0, 1), new Vector2(210, y - 8), new Vector2(240, 20));
                bar.Backing(new Color(0.3f, 0.25f, 0.16f));
                var fill = bar.Img("Fill", WWTheme.Brass);
                statFill[s] = fill.rectTransform;
                statValue[s] = desc.Box("SV" + s, new Vector2(0, 1), new Vector2(458, y), new Vector2(96, 36))
                    .Label("", 22, WWTheme.Brass, TextAlignmentOptions.Left);
            }
            descText = planeBlurb;                       // old field, no longer used, kept so nothing breaks

            // start button along the bottom
            var startPos = selectRoot.transform.Box("Start", new Vector2(0.5f, 0), new Vector2(210, 90), new Vector2(400, 90));
            startBtn = startPos.MakeButton("TAKE OFF", 40, OnStart, new Color(0.82f, 0.7f, 0.3f));
            var backPos = selectRoot.transform.Box("Back", new Vector2(0.5f, 0), new Vector2(-210, 90), new Vector2(400, 90));
            backBtn = backPos.MakeButton("BACK", 40, OnSelectBack);

            // lobby side panel, player list
            lobbyExtras = selectRoot.transform.Rect("Lobby");
            var plist = lobbyExtras.Box("Players", new Vector2(1, 1), new Vector2(-54, -170), new Vector2(360, 300));
            plist.Backing(WWTheme.Panel);
            var pl = plist.Rect("Pad", insetMin: new Vector2(18, 12), insetMax: new Vector2(-18, -12));
            playersText = pl.Label("", 26, WWTheme.Parchment, TextAlignmentOptions.TopLeft);

            // spectate option, only with the lobby, lined up under the mode stack
            modeBtn[2] = lobbyExtras.Box("ModeSpec", ta, new Vector2(40, -454), new Vector2(380, 130))
                .MakeButton("", 34, () => { selSpectate = true; PushChoice(); RefreshRole(); if (MatchManager.I.State == MatchState.Playing) pickOpen = false; });

            // options panel where the lobby list sits
            optionsPanel = selectRoot.transform.Box("Options", tb, new Vector2(-54, -170), new Vector2(360, 430));
            optionsPanel.Backing(WWTheme.Panel);
            var op = new Vector2(0.5f, 1);
            optionsPanel.Box("OptT", op, new Vector2(0, -10), new Vector2(320, 40))
                .Label("OPTIONS", 30, WWTheme.Brass, TextAlignmentOptions.Left, FontStyles.Bold);
            // The label starts as "SOUND". RefreshAudioTexts at the end of this method adds the
            // percentage.
            sfxPctSel = optionsPanel.Box("SndL", op, new Vector2(0, -56), new Vector2(320, 30))
                .Label("SOUND", 24, WWTheme.Parchment, TextAlignmentOptions.Left, FontStyles.Bold);
            // Each slider writes GameAudio and then resyncs every volume label and slider,
            // including the pause window's copies.
            sfxSel = optionsPanel.MakeSlider("Sfx", op, new Vector2(0, -88), new Vector2(320, 40),
                GameAudio.Sfx, v => { GameAudio.Sfx = v; RefreshAudioTexts(); });
            musicPctSel = optionsPanel.Box("MusL", op, new Vector2(0, -138), new Vector2(320, 30))
                .Label("MUSIC", 24, WWTheme.Parchment, TextAlignmentOptions.Left, FontStyles.Bold);
            musicSel = optionsPanel.MakeSlider("Music", op, new Vector2(0, -170), new Vector2(320, 40),
                GameAudio.Music, v => { GameAudio.Music = v; RefreshAudioTexts(); });
            MakeCheck(optionsPanel, new Vector2(0, -226), "MUTE MUSIC",
                () => GameAudio.MusicMuted, v => GameAudio.MusicMuted = v);
            MakeCheck(optionsPanel, new Vector2(0, -274), "INVERT DIVE / CLIMB",
                () => PlaneInput.InvertPitch, v => PlaneInput.InvertPitch = v);
            // The change is saved through MatchRules, and RefreshFFTexts updates the host page
            // button and all checkboxes.
            ffSelCheck = MakeCheck(optionsPanel, new Vector2(0, -370), "FRIENDLY FIRE",
                () => MatchRules.FriendlyFire, v => { MatchRules.FriendlyFire = v; MatchRules.SavePreferences(); RefreshFFTexts(); });
            MakeCheck(optionsPanel, new Vector2(0, -322), "SHOW PLAYER NAMES",
                () => WorldMarkers.ShowNames, v => WorldMarkers.ShowNames = v);
            RefreshAudioTexts();
        }

        // gunner vs pilot vs watch, one button each
        void RefreshMode()
        {
            // Highlights one of three mode buttons. Spectate (2) wins only in network modes,
            // otherwise gunner (1) or pilot (0). In single player with selSpectate still true and
            // the gunner role, cur is 1.
            bool net = NetSession.I != null && NetSession.I.Mode != NetMode.Standalone;
            int cur = (selSpectate && net) ? 2 : (selRole == PlayerRole.Gunner ? 1 : 0);
            string[] names = { "PILOT", "CANNON GUNNER", "SPECTATE" };
            string[] blurbs = { "fly a plane: dogfight and bomb", "man a field cannon, shell them", "just watch the battle" };
            for (int i = 0; i < 3; i++)
            {
                if (modeBtn[i] == null) continue;
                bool on = i == cur;
                // The chosen button gets coloured arrow markers and a brighter fill. Each button's
                // second line is its blurb at 52% size.
                WWTheme.SetText(modeBtn[i], (on ? "<color=#8A1C10>» " + names[i] + " «</color>" : names[i]) + "\n<size=52%>" + blurbs[i] + "</size>");
                WWTheme.SetButtonColor(modeBtn[i], on ? new Color(0.96f, 0.8f, 0.28f) : WWTheme.ParchmentDark);
            }
        }

        /// <summary>
        /// Shows the select page, for single player (net false) or a network lobby (net true), and
        /// resets the side, plane and spectate choices.
        /// </summary>
        void OpenSelect(bool net)
        {
            selectRoot.SetActive(true);
            lobbyExtras.gameObject.SetActive(net);
            // The player list spans y -170 to -470, so in network games the options panel drops to
            // -490 to sit just below it.
            optionsPanel.anchoredPosition = new Vector2(-54, net ? -490 : -170);
            RefreshRole();
            // Friendly fire is only offered to whoever sets the rules, the single player or the
            // host.
            ffSelCheck.SetActive(!net || (NetSession.I != null && NetSession.I.Mode == NetMode.Host));
            RefreshFFTexts();
            selSpectate = net && carrySpectate && MatchManager.I.State == MatchState.Lobby;
            selTeam = MatchManager.I.Local != null ? MatchManager.I.Local.team : Team.Allies;
            // Plane 0 of the side just chosen. RebuildPlanes then redraws the list and description
            // for this side.
            selPlane = 0;
            RebuildPlanes();
            RefreshPlayers();
            // Sends the starting choice so the lobby list shows this player's side at once.
            if (net) PushChoice();
        }

        /// <summary>
        /// Applies a role change: mode highlights, plane list visibility and the description panel.
        /// </summary>
        void RefreshRole()
        {
            bool gun = selRole == PlayerRole.Gunner;
            RefreshMode();
            if (planeListRoot != null) planeListRoot.gameObject.SetActive(!gun);
            RefreshSelection();
            // In network modes UpdateSelectNet rewrites the start button every frame, so only
            // single player sets its text here.
            if (NetSession.I == null || NetSession.I.Mode == NetMode.Standalone)
                WWTheme.SetText(startBtn, selRole == PlayerRole.Gunner ? "MAN THE CANNON" : "TAKE OFF");
        }

        /// <summary>
        /// A plane index is only meaningful within one side's list, so switching side resets it to
        /// the first aircraft.
        /// </summary>
        void PickTeam(Team t)
        {
            selTeam = t;
            selPlane = 0;
            RebuildPlanes();
            PushChoice();
        }

        /// <summary>
        /// Network modes send the full choice to the session. Single player writes side and plane
        /// straight into the local record, when one exists.
        /// </summary>
        void PushChoice()
        {
            if (NetSession.I != null && NetSession.I.Mode != NetMode.Standalone)
                NetSession.I.SetLobbyChoice(selTeam, selPlane, selSpectate, selRole);
            else if (MatchManager.I.Local != null)
            {
                MatchManager.I.Local.team = selTeam;
                MatchManager.I.Local.planeIdx = selPlane;
            }
        }

        /// <summary>
        /// Replaces the aircraft buttons with those of selTeam's catalogue. Each button stores its
        /// own index and selects, pushes and redraws when clicked.
        /// </summary>
        void RebuildPlanes()
        {
            foreach (var b in planeButtons) Destroy(b.gameObject);
            planeButtons.Clear();
            var planes = PlaneCatalog.I.ForTeam(selTeam);
            for (int i = 0; i < planes.Length; i++)
            {
                int idx = i;
                // Buttons are 84 px high on a 96 px pitch, leaving 12 px between them.
                var r = planeListRoot.Box("P" + i, new Vector2(0.5f, 1), new Vector2(0, -i * 96), new Vector2(460, 84));
                var b = r.MakeButton(planes[i].name, 36, () => { selPlane = idx; PushChoice(); RefreshSelection(); }, WWTheme.ParchmentDark);
                planeButtons.Add(b);
            }
            RefreshSelection();
        }

        /// <summary>
        /// Redraws the description panel for the current side and plane, or for the field cannon
        /// when the role is gunner.
        /// </summary>
        void RefreshSelection()
        {
            var planes = PlaneCatalog.I.ForTeam(selTeam);
            // Keeps selPlane inside the current side's list after a side change or a shorter
            // catalogue.
            selPlane = Mathf.Clamp(selPlane, 0, planes.Length - 1);
            for (int i = 0; i < planeButtons.Count; i++)
                WWTheme.SetButtonColor(planeButtons[i], i == selPlane ? new Color(1f, 0.92f, 0.62f) : WWTheme.ParchmentDark);
            var p = planes[selPlane];
            string team = ColorUtility.ToHtmlStringRGB(WWTheme.TeamColor(selTeam));
            planeTitle.text = "<color=#" + team + ">" + p.name + "</color>  <size=24><color=#C8A04A>" + TeamInfo.Name(selTeam) + "</color></size>";
            planeBlurb.text = p.blurb;

            // stat bars, 0..1 each, scaled against rough ranges
            float[] vals = { Mathf.InverseLerp(45, 80, p.maxSpeed), Mathf.InverseLerp(0.7f, 1.40f, p.agility),
                             Mathf.InverseLerp(50, 140, p.health), p.bombs / 8f };
            // Speed is shown times 3.6 as km/h, so 62.5 reads "225 km/h". Agility uses two
            // decimals with an "x", such as "1.05x".
            string[] nums = { Mathf.RoundToInt(p.maxSpeed * 3.6f) + " km/h", p.agility.ToString("0.00") + "x",
                              Mathf.RoundToInt(p.health).ToString(), p.bombs.ToString() };
            string[] labs = { "Top speed", "Agility", "Armour", "Bombs" };
            for (int i = 0; i < 4; i++)
            {
                statFill[i].anchorMin = Vector2.zero;
                statFill[i].anchorMax = new Vector2(Mathf.Clamp01(vals[i]), 1);
                statValue[i].text = nums[i];
                statLabel[i].text = labs[i];
            }
            if (preview != null)
            {
                // The preview shows a side's cannon for gunners, otherwise the plane with its own
                // skin.
                if (selRole == PlayerRole.Gunner) preview.ShowCannon(selTeam);
                else preview.Show(p, p.skin);
            }
            // Overwrites the plane values written above with fixed cannon figures. anchorMin was
            // already zeroed by the first loop.
            if (selRole == PlayerRole.Gunner)
            {
                // a cannon, not a flyer. Reuse the stat bars for what matters on the gun
                planeTitle.text = "<color=#" + team + ">Field Cannon</color>  <size=24><color=#C8A04A>" + TeamInfo.Name(selTeam) + "</color></size>";
                planeBlurb.text = "Aim with mouse, keys or stick; fire to send a shell over the lines. The camera rides your shell to its impact.";
                string[] gn = { "1700 m", "4 s", "90", "26 m" };
                // The armour fill uses the same 50..140 scale as planes, so 90 fills (90-50)/90,
                // about 44%.
                float[] gv = { 1f, 0.6f, Mathf.InverseLerp(50, 140, 90), 0.5f };
                string[] gl = { "Reach", "Rate of fire", "Armour", "Blast" };
                for (int i = 0; i < 4; i++)
                {
                    statFill[i].anchorMax = new Vector2(Mathf.Clamp01(gv[i]), 1);
                    statValue[i].text = gn[i];
                    statLabel[i].text = gl[i];
                }
            }
            // Repeats the mode highlight, so any path that redraws the selection also keeps the
            // mode buttons current.
            RefreshMode();
        }

        /// <summary>
        /// A nine-segment text gauge. The bright count is the value's position between lo and hi
        /// times 8, rounded, plus 1, kept within 1..9. A value midway gives 5 bright and 4 dim
        /// segments.
        /// </summary>
        static string Bar(float v, float lo, float hi)
        {
            int n = Mathf.Clamp(Mathf.RoundToInt(Mathf.InverseLerp(lo, hi, v) * 8f) + 1, 1, 9);
            return "<color=#C8A04A>" + new string('|', n) + "</color><color=#555>" + new string('|', 9 - n) + "</color>";
        }

        /// <summary>
        /// Lists lobby players in network modes only. Names are in team colour, or grey when
        /// watching, with host, watching or gunner tags.
        /// </summary>
        void RefreshPlayers()
        {
            if (playersText == null || NetSession.I == null || NetSession.I.Mode == NetMode.Standalone) return;
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("<b>PILOTS</b>\n");
            foreach (var lp in NetSession.I.GetLobbyPlayers())
            {
                // The lobby entry's numeric team is cast to Team for its colour.
                string col = ColorUtility.ToHtmlStringRGB(lp.spectate ? Color.gray : WWTheme.TeamColor((Team)lp.team));
                sb.AppendLine("<color=#" + col + ">" + lp.name + "</color>" + (lp.host ? "  <size=20>(host)</size>" : "") +
                              (lp.spectate ? "  <size=20>watching</size>" : (lp.role == 1 ? "  <size=20>gunner</size>" : "")));
            }
            playersText.text = sb.ToString();
        }

        /// <summary>
        /// Acts on the start button according to mode and match state.
        /// </summary>
        void OnStart()
        {
            var net = NetSession.I != null ? NetSession.I.Mode : NetMode.Standalone;
            var mm = MatchManager.I;
            // Single player starts its own match with the current picks at once.
            if (net == NetMode.Standalone)
            {
                selectRoot.SetActive(false);
                mm.StartMatch(selTeam, selPlane, selRole);
                return;
            }
            // a running match must not be restarted, Enter Battle re-deploys you instead
            if (mm.State == MatchState.Lobby)
            {
                // In the lobby the host starts the match for everyone. A client of a dedicated
                // server enters straight away, with spectate cleared first so it deploys as a
                // fighter.
                if (net == NetMode.Host) { NetSession.I.HostStartMatch(); return; }
                if (net == NetMode.Client && NetSession.I.ServerIsDedicated)
                {
                    selSpectate = false;
                    PushChoice();
                    NetSession.I.EnterBattle();
                    return;
                }
            }
            else
            {
                // Mid-round or after the end, a network player is re-deployed with spectate off,
                // and pickOpen is cleared so the page closes.
                NetSession.I.SetLobbyChoice(selTeam, selPlane, false, selRole);
                NetSession.I.EnterBattle();
                pickOpen = false;
            }
        }

        /// <summary>
        /// Back returns to the title in single player. In a network round it closes the mid-battle
        /// pick, matching the "KEEP WATCHING" label. Otherwise it leaves the session through
        /// BackToMenu.
        /// </summary>
        void OnSelectBack()
        {
            if ((NetSession.I != null ? NetSession.I.Mode : NetMode.Standalone) == NetMode.Standalone)
            {
                selectRoot.SetActive(false);
                titleRoot.SetActive(true);
            }
            else if (MatchManager.I.State == MatchState.Playing)
                pickOpen = false;                             // back to flying
            else
                MatchManager.I.BackToMenu();
        }

        // ---------------------------------------------------------------- in battle HUD

        void BuildHud()
        {
            // Builds the HUD. Everything here, the world markers and minimap included, is shown or
            // hidden by toggling hudRoot.
            hudRoot = canvas.transform.Fill("HUD").gameObject;

            // scoreline at top
            var bar = hudRoot.transform.Box("ScoreBar", new Vector2(0.5f, 1), new Vector2(0, -14), new Vector2(900, 64));
            bar.Backing(WWTheme.Panel);
            scoreBar = bar.Label("", 34, WWTheme.Parchment, TextAlignmentOptions.Center);

            // flight instruments bottom left
            flightPanel = hudRoot.transform.Box("Flight", new Vector2(0, 0), new Vector2(30, 30), new Vector2(460, 190));
            flightPanel.Backing(WWTheme.Panel);
            var pad = flightPanel.Rect("Pad", insetMin: new Vector2(18, 10), insetMax: new Vector2(-18, -10));
            flightText = pad.Label("", 30, WWTheme.Parchment, TextAlignmentOptions.Left);

            // kill feed top left
            var feedRect = hudRoot.transform.Box("Feed", new Vector2(0, 1), new Vector2(30, -30), new Vector2(760, 240));
            feedText = feedRect.Label("", 28, WWTheme.Parchment, TextAlignmentOptions.TopLeft);

            // centre message
            var centre = hudRoot.transform.Box("Centre", new Vector2(0.5f, 0.5f), new Vector2(0, 160), new Vector2(1200, 160));
            centreText = centre.Label("", 60, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);

            // key hints
            var hints = hudRoot.transform.Box("Hint", new Vector2(0, 0), new Vector2(510, 12), new Vector2(1020, 36));
            hintText = hints.Label(FlyHint, 20, WWTheme.ParchmentDark, TextAlignmentOptions.Center);

            // spectator hints, shown in place of the usual
            var specHint = hudRoot.transform.Box("Spec", new Vector2(0.5f, 1), new Vector2(0, -112), new Vector2(1700, 110));
            specText = specHint.Label("", 34, new Color(1f, 0.84f, 0.2f), TextAlignmentOptions.Top, FontStyles.Bold);
            // second line, who you are following. Own box so the two never overlap
            var followHint = hudRoot.transform.Box("Follow", new Vector2(0.5f, 1), new Vector2(0, -232), new Vector2(1700, 110));
            followText = followHint.Label("", 40, new Color(1f, 0.85f, 0.2f), TextAlignmentOptions.Top);
            // A black outline keeps the spectator lines readable over bright sky.
            foreach (var t in new[] { specText, followText }) { t.outlineWidth = 0.22f; t.outlineColor = new Color32(0, 0, 0, 255); }

            popupText = hudRoot.transform.Box("Popup", new Vector2(0.5f, 0.5f), new Vector2(0, -190), new Vector2(900, 70))
                .Label("", 46, new Color(1f, 0.86f, 0.35f), TextAlignmentOptions.Center, FontStyles.Bold);

            // crosshair, a small gunsight cross
            crosshair = hudRoot.transform.Box("Cross", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(34, 34));
            // Four bars, each offset 12 px from the centre in one direction, leave the middle of
            // the sight open.
            foreach (var (n, s, p) in new (string, Vector2, Vector2)[] {
                ("h", new Vector2(14, 2), new Vector2(-12, 0)), ("h2", new Vector2(14, 2), new Vector2(12, 0)),
                ("v", new Vector2(2, 14), new Vector2(0, 12)), ("v2", new Vector2(2, 14), new Vector2(0, -12)) })
            {
                crosshair.Box(n, new Vector2(0.5f, 0.5f), p, s).Backing(new Color(1f, 0.93f, 0.6f, 0.9f));
            }

            // world markers and minimap live with the HUD, switched off together
            WorldMarkers.Build(hudRoot.transform);
            MinimapUI.Build(hudRoot.transform);
        }

        // in-game options, name and ring toggles, plus sound and music sliders
        void BuildPause()
        {
            // Builds the pause window. OpenPause and OpenMenuOptions decide which of its buttons
            // show and where the leave button sits.
            pauseRoot = canvas.transform.Img("Pause", new Color(0.04f, 0.03f, 0.02f, 0.75f)).gameObject;
            var w = pauseRoot.transform.Box("Window", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(780, 800));
            pauseWindow = w;
            w.Backing(new Color(0.10f, 0.08f, 0.05f, 0.97f));
            var frame = w.gameObject.AddComponent<Outline>();
            frame.effectColor = WWTheme.Brass; frame.effectDistance = new Vector2(4, -4);
            var top = new Vector2(0.5f, 1);

            w.Box("Title", top, new Vector2(0, -22), new Vector2(700, 80))
                .Label("WW FLYERS", 62, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);
            enterGameBtn = w.Box("Enter", top, new Vector2(0, -130), new Vector2(580, 92))
                .MakeButton("ENTER GAME", 42, EnterGameFromPause, new Color(0.82f, 0.7f, 0.3f));

            // Leave and Spectate sit side by side at x -150 and 150. The open methods move Leave's
            // parent to x 0 when it stands alone.
            pauseLeaveBtn = w.Box("Leave", top, new Vector2(-150, -240), new Vector2(270, 62))
                .MakeButton("LEAVE GAME", 28, () => { ClosePause(); MatchManager.I.BackToMenu(); });
            pauseSpecBtn = w.Box("Spec", top, new Vector2(150, -240), new Vector2(270, 62))
                .MakeButton("SPECTATE", 28, () => { ClosePause(); SetSpectate(true); });

            quitPauseBtn = w.Box("Quit", top, new Vector2(0, -318), new Vector2(330, 52))
                .MakeButton("QUIT TO DESKTOP", 24, () => Application.Quit());

            pauseHint = w.Box("Hint", top, new Vector2(0, -382), new Vector2(720, 36))
                .Label(PauseHintSpectating, 22, new Color(0.78f, 0.8f, 0.86f), TextAlignmentOptions.Center);

            // sound and music volume
            sfxPct = w.Box("SndL", top, new Vector2(-185, -434), new Vector2(330, 34))
                .Label("SOUND", 26, WWTheme.Parchment, TextAlignmentOptions.Left, FontStyles.Bold);
            sfxSlider = w.MakeSlider("Sfx", top, new Vector2(-185, -472), new Vector2(330, 44),
                GameAudio.Sfx, v => { GameAudio.Sfx = v; RefreshAudioTexts(); });
            musicPct = w.Box("MusL", top, new Vector2(185, -434), new Vector2(330, 34))
                .Label("MUSIC", 26, WWTheme.Parchment, TextAlignmentOptions.Left, FontStyles.Bold);
            musicSlider = w.MakeSlider("Music", top, new Vector2(185, -472), new Vector2(330, 44),
                GameAudio.Music, v => { GameAudio.Music = v; RefreshAudioTexts(); });

            MakeCheck(w, new Vector2(-185, -550), "MUTE MUSIC", () => GameAudio.MusicMuted, v => GameAudio.MusicMuted = v);
            MakeCheck(w, new Vector2(185, -550), "SHOW PLAYER NAMES", () => WorldMarkers.ShowNames, v => WorldMarkers.ShowNames = v);
            MakeCheck(w, new Vector2(-185, -598), "INVERT DIVE / CLIMB", () => PlaneInput.InvertPitch, v => PlaneInput.InvertPitch = v);
            // Kept so the open methods can hide friendly fire for clients.
            ffCheckObj = MakeCheck(w, new Vector2(185, -598), "FRIENDLY FIRE", () => MatchRules.FriendlyFire, v =>
            {
                MatchRules.FriendlyFire = v; MatchRules.SavePreferences(); RefreshFFTexts();
            });

            // windowed or fullscreen, one toggle row apart from the rest
            dispPauseBtn = w.Box("Disp", top, new Vector2(0, -664), new Vector2(380, 50))
                .MakeButton(DisplayMode.Label(), 22, () => { DisplayMode.Toggle(); WWTheme.SetText(dispPauseBtn, DisplayMode.Label()); });

            w.Box("HelpHint", top, new Vector2(0, -736), new Vector2(720, 30))
                .Label("H  all keys and rules", 20, WWTheme.ParchmentDark, TextAlignmentOptions.Center);
        }

        // A labelled checkbox that reads the live value each time the pages refresh, takes
        // getter and setter delegates so one builder serves every toggle (music, names, invert, friendly fire).
        GameObject MakeCheck(RectTransform parent, Vector2 pos, string label,
                             System.Func<bool> get, System.Action<bool> set)
        {
            // The clickable row for one toggle. A 40 px high box is pinned by its top edge at pos.
            var box = parent.Box("Check", new Vector2(0.5f, 1), pos, new Vector2(340, 40));
            box.pivot = new Vector2(0.5f, 1);
            // An almost transparent backing gives the Button a raycast target across the whole
            // row. The square and tick below turn raycasts off, so clicks anywhere on the row
            // reach it.
            var hit = box.Backing(new Color(0, 0, 0, 0.01f));
            var b = box.gameObject.AddComponent<Button>();
            b.targetGraphic = hit;
            b.transition = Selectable.Transition.None;
            var sq = box.Box("Box", new Vector2(0, 0.5f), new Vector2(6, 0), new Vector2(26, 26));
            sq.pivot = new Vector2(0, 0.5f);
            sq.Backing(new Color(0.15f, 0.15f, 0.17f, 0.95f)).raycastTarget = false;
            var frame = sq.gameObject.AddComponent<Outline>();
            frame.effectColor = WWTheme.Brass; frame.effectDistance = new Vector2(1.5f, -1.5f);
            var tick = sq.Box("Tick", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(16, 16));
            tick.Backing(new Color(0.85f, 0.42f, 0.12f)).raycastTarget = false;
            var caption = box.Rect("Lbl", insetMin: new Vector2(42, 0));
            caption.Label(label, 24, new Color(0.85f, 0.88f, 0.94f), TextAlignmentOptions.Left);
            // The tick is visible exactly while get() returns true.
            System.Action refresh = () => tick.gameObject.SetActive(get());
            // A click flips the value through the delegates and then reruns every registered
            // refresh, so a duplicate toggle on the other page redraws too.
            b.onClick.AddListener(() => { set(!get()); foreach (var f in pauseChecks) f(); });
            pauseChecks.Add(refresh);
            // Draws the starting state once at build time.
            refresh();
            return box.gameObject;
        }

        /// <summary>
        /// Closes the pause page and acts only for a spectator. Single player drops spectating
        /// directly. Network modes set pickOpen, so Update opens the select page, where Take Off
        /// re-deploys.
        /// </summary>
        void EnterGameFromPause()
        {
            var mm = MatchManager.I;
            var net = NetSession.I != null ? NetSession.I.Mode : NetMode.Standalone;
            ClosePause();
            if (mm == null || !mm.IsSpectating) return;
            if (net == NetMode.Standalone) SetSpectate(false);
            else pickOpen = true;          // net modes pick a plane, then Take Off
        }

        /// <summary>
        /// Writes both volumes as percentages on both pages and moves all four sliders to match.
        /// For example, Sfx 0.754 reads "SOUND 75%".
        /// </summary>
        void RefreshAudioTexts()
        {
            if (sfxPct != null) sfxPct.text = "SOUND  " + Mathf.RoundToInt(GameAudio.Sfx * 100f) + "%";
            if (musicPct != null) musicPct.text = "MUSIC  " + Mathf.RoundToInt(GameAudio.Music * 100f) + "%";
            // SetValueWithoutNotify moves a slider without firing its callback, so syncing never
            // re-enters this method.
            if (musicSlider != null) musicSlider.SetValueWithoutNotify(GameAudio.Music);
            if (sfxSlider != null) sfxSlider.SetValueWithoutNotify(GameAudio.Sfx);
            if (sfxPctSel != null) sfxPctSel.text = "SOUND  " + Mathf.RoundToInt(GameAudio.Sfx * 100f) + "%";
            if (musicPctSel != null) musicPctSel.text = "MUSIC  " + Mathf.RoundToInt(GameAudio.Music * 100f) + "%";
            if (sfxSel != null) sfxSel.SetValueWithoutNotify(GameAudio.Sfx);
            if (musicSel != null) musicSel.SetValueWithoutNotify(GameAudio.Music);
            // Redraws every checkbox, such as music mute after a volume change.
            foreach (var f in pauseChecks) f();
        }

        // Esc outside a battle opens the options page
        void HandleMenuEscape(MatchManager mm)
        {
            // Handles Esc and pad Start outside the HUD. Update calls this before its own battle
            // Esc handling, and the early return below keeps the two from acting on the same
            // press.
            var kb = Keyboard.current;
            bool pressed = (kb != null && kb.escapeKey.wasPressedThisFrame) || PadInput.StartPressed();
            if (!pressed) return;
            // in battle the HUD takes Esc, unless the plane select page is up
            if ((mm.State == MatchState.Playing || mm.State == MatchState.Ended) && !selectRoot.activeSelf) return;
            // Chat and the help card take Esc first, including a press they already consumed
            // earlier this frame.
            if (ChatBox.IsComposing || ChatBox.EscapeConsumedFrame == Time.frameCount) return;
            if (HelpCard.IsOpen || HelpCard.EscapeConsumedFrame == Time.frameCount) return;
            // a focused text field keeps its Esc
            var selObj = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            var field = selObj != null ? selObj.GetComponent<TMP_InputField>() : null;
            if (field != null && field.isFocused) return;
            // pause page toggle
            if (PauseOpen) { ClosePause(); return; }
            OpenMenuOptions(mm);
        }

        // Options with no battle running, just the shared settings, time never stops here
        void OpenMenuOptions(MatchManager mm)
        {
            menuPause = true;
            PauseOpen = true;
            pauseRoot.SetActive(true);
            RefreshAudioTexts();
            var net = NetSession.I != null ? NetSession.I.Mode : NetMode.Standalone;
            // Leave is hidden only in single player away from the select page, where there is no
            // session or match to leave.
            bool solo = net == NetMode.Standalone && !selectRoot.activeSelf;
            enterGameBtn.gameObject.SetActive(false);
            pauseSpecBtn.gameObject.SetActive(false);
            pauseHint.gameObject.SetActive(false);
            pauseLeaveBtn.gameObject.SetActive(!solo);
            // the leave button sits centred
            var leaveRect = (RectTransform)pauseLeaveBtn.transform.parent;
            // With Spectate hidden, the leave button moves to the centre of its row.
            leaveRect.anchoredPosition = new Vector2(0, leaveRect.anchoredPosition.y);
            ffCheckObj.SetActive(net == NetMode.Standalone || net == NetMode.Host);
        }

        /// <summary>
        /// Opens the pause window during a round or its end screen, and configures buttons for
        /// spectating versus fighting.
        /// </summary>
        void OpenPause()
        {
            var mm = MatchManager.I;
            if (mm == null || (mm.State != MatchState.Playing && mm.State != MatchState.Ended)) return;
            menuPause = false;
            PauseOpen = true;
            pauseRoot.SetActive(true);
            RefreshAudioTexts();
            enterGameBtn.gameObject.SetActive(true);
            bool spectating = mm.IsSpectating;
            bool live = mm.State == MatchState.Playing;
            var net = NetSession.I != null ? NetSession.I.Mode : NetMode.Standalone;
            // Enter only does anything from spectating in a live round, hiding it read as broken
            enterGameBtn.interactable = spectating && live;
            WWTheme.SetButtonColor(enterGameBtn, spectating && live ? new Color(0.82f, 0.7f, 0.3f) : new Color(0.42f, 0.38f, 0.3f, 0.9f));
            pauseSpecBtn.gameObject.SetActive(!spectating && live);
            // leaving keeps its slot on screen, moved to the middle only when there is no button beside it
            var leaveRect = (RectTransform)pauseLeaveBtn.transform.parent;
            // Leave moves to x 0 exactly when the Spectate button is hidden, that is while
            // spectating or once the round has ended.
            leaveRect.anchoredPosition = new Vector2(spectating || !live ? 0 : -150, leaveRect.anchoredPosition.y);
            pauseHint.gameObject.SetActive(spectating && live);
            ffCheckObj.SetActive(net == NetMode.Standalone || net == NetMode.Host);
            // The cursor is freed for clicking. ClosePause locks it again.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            // Only single player freezes time. In network games the battle keeps running behind
            // the window.
            if (net == NetMode.Standalone) Time.timeScale = 0f;
        }

        /// <summary>
        /// Closes any pause page, restores normal time, and relocks and hides the cursor only when
        /// the player is flying or aiming.
        /// </summary>
        void ClosePause()
        {
            PauseOpen = false;
            menuPause = false;
            pauseRoot.SetActive(false);
            Time.timeScale = 1f;
            var mm = MatchManager.I;
            if (mm != null && mm.PlayerControlled)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        /// <summary>
        /// Flips pitch inversion and redraws its labels and checkboxes.
        /// </summary>
        void ToggleInvert() { PlaneInput.InvertPitch = !PlaneInput.InvertPitch; RefreshFFTexts(); }

        /// <summary>
        /// Used by the host page button. The new value is saved at once.
        /// </summary>
        void ToggleFriendlyFire()
        {
            MatchRules.FriendlyFire = !MatchRules.FriendlyFire;
            MatchRules.SavePreferences();
            RefreshFFTexts();
        }

        /// <summary>
        /// Rewrites the ON/OFF and tick labels on whichever buttons exist, then reruns every
        /// checkbox refresh.
        /// </summary>
        void RefreshFFTexts()
        {
            string ff = "FRIENDLY FIRE: " + (MatchRules.FriendlyFire ? "ON" : "OFF");
            if (ffHostBtn != null) WWTheme.SetText(ffHostBtn, ff);
            if (ffSelBtn != null) WWTheme.SetText(ffSelBtn, ff);
            string inv = (PlaneInput.InvertPitch ? "[X]" : "[  ]") + " INVERT DIVE / CLIMB";
            if (invSelBtn != null) WWTheme.SetText(invSelBtn, inv);
            foreach (var f in pauseChecks) f();            // the checkbox slots
        }

        /// <summary>
        /// Switches the local player between spectating and fighting during a live round. It does
        /// nothing without a local record or outside Playing.
        /// </summary>
        void SetSpectate(bool on)
        {
            var mm = MatchManager.I;
            var net = NetSession.I != null ? NetSession.I.Mode : NetMode.Standalone;
            if (mm.Local == null || mm.State != MatchState.Playing) return;
            if (net == NetMode.Client)
            {
                // ask the server to re-deploy the caller as a spectator (or fighter)
                if (on)
                {
                    // A client leaves locally, marks itself spectating, and sends the choice with
                    // spectate set so the server knows.
                    mm.ClientLeaveBattle();
                    mm.Local.spectate = true;
                    NetSession.I.SetLobbyChoice(mm.Local.team, mm.Local.planeIdx, true, mm.Local.role);
                }
                else
                {
                    // The choice with spectate cleared is sent before EnterBattle, so the server
                    // has it when it deploys the player.
                    NetSession.I.SetLobbyChoice(mm.Local.team, mm.Local.planeIdx, false, mm.Local.role);
                    NetSession.I.EnterBattle();
                }
                return;
            }
            // Host and single player change the record directly. The host then re-sends the lobby
            // so clients' lists show the change.
            mm.SetLocalSpectate(on);
            if (net == NetMode.Host) NetSession.I.PushLobby();
        }

        // ---------------------------------------------------------------- scoreboard

        void BuildScoreboard()
        {
            // Builds the Tab scoreboard: a framed window with two team columns, each split into
            // four aligned text columns.
            scoreRoot = canvas.transform.Box("Scoreboard", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1560, 840)).gameObject;
            var root = (RectTransform)scoreRoot.transform;
            root.Backing(new Color(0.10f, 0.08f, 0.05f, 0.95f));
            var frame = scoreRoot.AddComponent<Outline>();
            frame.effectColor = WWTheme.Brass; frame.effectDistance = new Vector2(4, -4);
            sbTitle = root.Box("T", new Vector2(0.5f, 1), new Vector2(0, -14), new Vector2(1500, 70))
                .Label("SCOREBOARD", 50, WWTheme.Parchment, TextAlignmentOptions.Center, FontStyles.Bold);

            for (int i = 0; i < 2; i++)
            {
                // Columns start at x 30 and 790, each 740 wide, leaving a 20 px gutter.
                var col = root.Box("Team" + i, new Vector2(0, 1), new Vector2(30 + i * 760, -100), new Vector2(740, 640));
                col.Backing(new Color(0, 0, 0, 0.28f));
                sbHead[i] = col.Box("H", new Vector2(0, 1), new Vector2(18, -8), new Vector2(704, 54))
                               .Label("", 38, WWTheme.Parchment, TextAlignmentOptions.Left, FontStyles.Bold);
                // column headers on their own row so long names never run into them
                float[] xs = { 18, 400, 500, 610 };
                float[] ws = { 370, 90, 100, 112 };
                string[] hd = { "PILOT", "KILLS", "DEATHS", "SCORE" };
                for (int c = 0; c < 4; c++)
                {
                    col.Box("CH" + c, new Vector2(0, 1), new Vector2(xs[c], -66), new Vector2(ws[c], 30))
                        .Label(hd[c], 20, WWTheme.Brass, c == 0 ? TextAlignmentOptions.Left : TextAlignmentOptions.Right, FontStyles.Bold);
                    // Each stat is its own text block with one line per player. The shared font
                    // size and line spacing keep a player's row level across all four blocks.
                    var cell = col.Box("C" + c, new Vector2(0, 1), new Vector2(xs[c], -100), new Vector2(ws[c], 520))
                                  .Label("", 30, WWTheme.Parchment,
                                         c == 0 ? TextAlignmentOptions.TopLeft : TextAlignmentOptions.TopRight);
                    cell.richText = true;
                    cell.enableWordWrapping = false;   // a long name is cut off at its box instead of wrapping
                    cell.overflowMode = TextOverflowModes.Truncate;
                    cell.lineSpacing = 8f;             // a little air between pilot rows
                    if (c == 0) sbName[i] = cell;
                    else if (c == 1) sbKills[i] = cell;
                    else if (c == 2) sbDeaths[i] = cell;
                    else sbScore[i] = cell;
                }
            }

            sbFoot = root.Box("Foot", new Vector2(0.5f, 0), new Vector2(0, 14), new Vector2(1500, 70))
                        .Label("", 24, WWTheme.Brass, TextAlignmentOptions.Center);
            scoreText = sbTitle;                         // reused for time line, harmless
        }

        /// <summary>
        /// Builds the end-of-round page: a results panel near the top and a back button along the
        /// bottom.
        /// </summary>
        void BuildEnd()
        {
            endRoot = canvas.transform.Fill("End").gameObject;
            var t = endRoot.transform.Box("T", new Vector2(0.5f, 1), new Vector2(0, -96), new Vector2(1100, 290));
            // Clicks pass through the results backdrop.
            t.Backing(new Color(0.05f, 0.04f, 0.03f, 0.62f)).raycastTarget = false;
            endText = t.Label("", 40, WWTheme.Parchment, TextAlignmentOptions.Center);
            var b = endRoot.transform.Box("Menu", new Vector2(0.5f, 0), new Vector2(0, 50), new Vector2(420, 80));
            b.MakeButton("BACK TO MENU", 38, () => MatchManager.I.BackToMenu(), new Color(0.82f, 0.7f, 0.3f));
        }

        /// <summary>
        /// Shows the corner controller note while the HUD is hidden, and lists connected gamepads
        /// and joysticks.
        /// </summary>
        void UpdateControllerText()
        {
            // the corner note shows only while the HUD is hidden
            controllerText.gameObject.SetActive(hudRoot != null && !hudRoot.activeSelf);
            // Unscaled time keeps the scan running while single player has time frozen on the
            // pause page.
            if (Time.unscaledTime < padTextAt) return;   // rescan twice a second, not every frame
            padTextAt = Time.unscaledTime + 0.5f;
            var found = new List<string>();
            foreach (var d in InputSystem.devices)
                if (d is Gamepad || d is Joystick)
                    found.Add(d.displayName + (d is Gamepad ? "" : " (joystick)"));
            controllerText.text = found.Count > 0
                ? "Controller: " + string.Join(", ", found) + "   -   fly with the left stick, Start = menu"
                : "No controller detected. Xbox, PlayStation, Switch Pro and most USB pads work: plug in, then move a stick or press a button.";
        }

        // keyboard and controller drive the menu, so something always keeps focus once a page shows
        void EnsureUiSelection()
        {
            var es = EventSystem.current;
            if (es == null || !PadInput.Present) return;
            var sel = es.currentSelectedGameObject;
            if (sel != null && sel.activeInHierarchy) return;
            foreach (var page in new[] { pauseRoot, endRoot, connectingRoot, selectRoot, hostRoot, joinRoot, titleRoot })
            {
                if (page == null || !page.activeSelf) continue;
                foreach (var b in page.GetComponentsInChildren<Button>())
                    if (b.interactable && b.gameObject.activeInHierarchy)
                    {
                        es.SetSelectedGameObject(b.gameObject);
                        return;
                    }
            }
        }

        /// <summary>Turn the canvas down on narrow windows so nothing reaches off the side.</summary>
        void FitScaler()
        {
            // When width over height is below 1.7778 the scaler matches width (0), otherwise
            // height (1). A 1280x1024 window, ratio 1.25, matches width. A 2560x1080 window, ratio
            // about 2.37, matches height.
            var scaler = canvas != null ? canvas.GetComponent<CanvasScaler>() : null;
            if (scaler != null)
                scaler.matchWidthOrHeight = (float)Screen.width / Mathf.Max(1, Screen.height) < 1.7778f ? 0f : 1f;
        }

        /// <summary>
        /// Runs the UI each frame. Menu-wide work comes first, then the connecting page,
        /// auto-enter, the select page, page visibility, and finally HUD drawing, which is skipped
        /// when the HUD is hidden.
        /// </summary>
        void Update()
        {
            var mm = MatchManager.I;
            // Nothing runs before MatchManager exists, or on a command-line server.
            if (mm == null || NetSession.CommandLineServer) return;
            FitScaler();
            EnsureUiSelection();
            UpdateControllerText();
            HandleMenuEscape(mm);
            // F11 or Alt+Enter, flip windowed and fullscreen from wherever the player is
            var keys = Keyboard.current;
            // F11 or either Alt with Enter flips display mode from any page, and relabels the
            // pause window's display button.
            if (keys != null && (keys.f11Key.wasPressedThisFrame ||
                                 (keys.enterKey.wasPressedThisFrame && (keys.leftAltKey.isPressed || keys.rightAltKey.isPressed))))
            {
                DisplayMode.Toggle();
                if (dispPauseBtn != null) WWTheme.SetText(dispPauseBtn, DisplayMode.Label());
            }
            // True while a front-end page or the connecting page is up.
            MenuUp = titleRoot.activeSelf || hostRoot.activeSelf || joinRoot.activeSelf || connectingRoot.activeSelf;
            var net = NetSession.I != null ? NetSession.I.Mode : NetMode.Standalone;

            // On the connecting page: once connected as a client it moves to the lobby select
            // page, and after 10 seconds it stops the session and returns to the menu. The return
            // keeps the rest of Update from showing other pages meanwhile.
            if (connectingRoot.activeSelf)
            {
                if (net == NetMode.Client && NetSession.I.Connected)
                {
                    connectingRoot.SetActive(false);
                    OpenSelect(net: true);
                }
                else if (Time.time - connectStart > 10f)
                {
                    NetSession.I.Stop();
                    MatchManager.I.BackToMenu();
                }
                return;
            }

            // One-shot entry for -autoenter. It fires when a client is connected and either a
            // round is live or a dedicated server is in the lobby. It waits until the local record
            // exists and is not yet in battle, then sends autoTeam, plane 0 and the pilot role.
            if (autoEnter && net == NetMode.Client && NetSession.I.Connected &&
                (mm.State == MatchState.Playing || (mm.State == MatchState.Lobby && NetSession.I.ServerIsDedicated)))
            {
                if (mm.Local != null && !mm.Local.inBattle)
                {
                    autoEnter = false;
                    NetSession.I.SetLobbyChoice(autoTeam, 0, false, PlayerRole.Pilot);
                    NetSession.I.EnterBattle();
                }
            }

            // what mode we are in, spectating or not
            if (mm.State == MatchState.Playing) wasSpectating = mm.IsSpectating;
            else if (mm.State == MatchState.Ended) carrySpectate = wasSpectating;
            else if (mm.State == MatchState.Lobby) carrySpectate = false;

            // The plane select page shows in net games while in the lobby, or mid battle
            // once pickOpen is set and the local player is out of the fight.
            // Standalone opens and closes it itself
            bool wantSelect = net != NetMode.Standalone && mm.Local != null &&
                              (mm.State == MatchState.Lobby || (mm.State == MatchState.Playing && pickOpen && !mm.Local.inBattle));
            // Once the player is in battle the mid-battle pick is spent, so the page does not come
            // back later in the round on its own.
            if (mm.Local != null && mm.Local.inBattle) pickOpen = false;
            // The single player select page is opened and closed by its own buttons, so the checks
            // below leave it alone.
            bool soloFlow = net == NetMode.Standalone && selectRoot.activeSelf;
            // Network modes alone let Update open or close the select page.
            if (wantSelect != selectRoot.activeSelf && net != NetMode.Standalone)
            {
                if (wantSelect) OpenSelect(net: true);
                else selectRoot.SetActive(false);
            }
            if (selectRoot.activeSelf && net != NetMode.Standalone) UpdateSelectNet(mm, net);
            // The preview object runs only while the select page shows.
            if (preview != null) preview.gameObject.SetActive(selectRoot.activeSelf);

            bool playing = mm.State == MatchState.Playing || mm.State == MatchState.Ended;
            // Menu pages turn off once a round is live, so a late Esc (or a click after the match ended) can
            // never leave Host/Join stacked behind the battle. The plane select page is the only one
            // that stays up during a mid battle pick (pickOpen).
            if (playing) { titleRoot.SetActive(false); hostRoot.SetActive(false); joinRoot.SetActive(false); }

            // The HUD shows during a round or its end screen unless the select page covers it.
            bool hud = playing && !selectRoot.activeSelf;
            if (hudRoot.activeSelf != hud) hudRoot.SetActive(hud);
            endRoot.SetActive(mm.State == MatchState.Ended);
            // In single player, if the lobby state leaves no page showing (for example after
            // returning from a match), the title comes back.
            if (mm.State == MatchState.Lobby && !soloFlow && net == NetMode.Standalone &&
                !hostRoot.activeSelf && !joinRoot.activeSelf && !titleRoot.activeSelf && !selectRoot.activeSelf)
                titleRoot.SetActive(true);

            // With no HUD the scoreboard is hidden and a battle pause page is closed. A menu
            // options page stays open.
            if (!hud)
            {
                scoreRoot.SetActive(false);
                if (PauseOpen && !menuPause) ClosePause();   // round ended while the pause page was open
                return;
            }

            // scoreboard on tab, Tab is ignored while typing a message
            bool tab = keys != null && keys.tabKey.isPressed && !ChatBox.IsComposing;
            scoreRoot.SetActive(tab && mm.State == MatchState.Playing);
            if (scoreRoot.activeSelf) DrawScoreboard(mm);

            // Esc in battle: chat and help take it first, then the pause page closes, then a followed
            // target is dropped, else the pause page opens
            if ((keys != null && keys.escapeKey.wasPressedThisFrame) || PadInput.StartPressed())
            {
                // Order matters: the first press while following drops the target, and a second
                // press opens the pause page.
                var spectatorCam = Camera.main != null ? Camera.main.GetComponent<SpectatorCam>() : null;
                // a message box might take this press, try it first
                if (ChatBox.IsComposing || ChatBox.EscapeConsumedFrame == Time.frameCount) { /* box handled it */ }
                else if (HelpCard.IsOpen || HelpCard.EscapeConsumedFrame == Time.frameCount) { /* help handled it */ }
                else if (PauseOpen) ClosePause();
                else if (mm.IsSpectating && spectatorCam != null && spectatorCam.Following != null) spectatorCam.Unfollow();
                else OpenPause();
            }

            // time left
            int left = Mathf.Max(0, Mathf.CeilToInt(mm.TimeLeft));
            var view = mm.ViewTeam;
            // A Neutral viewer sees the score line as if from the Allies' side.
            Team playerSide = view == Team.Neutral ? Team.Allies : view;
            Team enemySide = TeamInfo.Opposite(playerSide);

            // score line, your side on the left, others on the right
            string mine = TeamInfo.Name(playerSide).ToUpper();
            string theirs = TeamInfo.Name(enemySide).ToUpper();
            // Team colours come from WWTheme.Rel, relative to the viewing team, so the same side
            // can be coloured differently for different viewers.
            scoreBar.text = "<color=#" + ColorUtility.ToHtmlStringRGB(WWTheme.Rel(playerSide, view)) + ">" +
                mine + " " + mm.TeamScore(playerSide) + "</color>     " + (left / 60) + ":" + (left % 60).ToString("00") +
                "     <color=#" + ColorUtility.ToHtmlStringRGB(WWTheme.Rel(enemySide, view)) + ">" +
                mm.TeamScore(enemySide) + " " + theirs + "</color>";

            bool spectating = mm.IsSpectating;
            bool gun = mm.IsGunner;
            // Instruments are only for a pilot. Spectators and gunners lose the panel.
            flightPanel.gameObject.SetActive(!spectating && !gun);
            // spectating readout in place of the hint line
            var camSpec = Camera.main != null ? Camera.main.GetComponent<SpectatorCam>() : null;
            var target = spectating && camSpec != null ? camSpec.Following : null;
            if (!spectating) { specText.text = ""; followText.text = ""; }
            else
            {
                // While following, the first Esc only drops the target, hence "twice" in that
                // case.
                string head = target != null
                    ? "SPECTATING  -  press ESC twice, then ENTER GAME to play"
                    : "SPECTATING  -  press ESC, then ENTER GAME to play";
                // Control hints follow the input in use, pad or keyboard and mouse, and whether a
                // target is being followed.
                string controls = PadInput.Present
                    ? (target != null ? "Triggers zoom  -  A next player  -  B free camera  -  H all keys"
                                      : "Left stick pan  -  right stick look  -  triggers zoom  -  A follow a player  -  H all keys")
                    : (target != null ? "Wheel zoom  -  drag to look  -  F next player  -  H all keys"
                                      : "WASD pan  -  wheel zoom  -  drag to look  -  F follow a player  -  H all keys");
                specText.text = head + "\n<size=62%><color=#C9D2DE><b>" + controls + "</b></color></size>";
                if (target != null)
                {
                    var tr = SpectatorCam.RecordOf(target);
                    // The followed name comes from its score record. Without one it uses the
                    // aircraft's display name, or "aircraft" when that is empty.
                    string who = tr != null ? tr.name : target.displayName.Length > 0 ? target.displayName : "aircraft";
                    string side = ColorUtility.ToHtmlStringRGB(WWTheme.Rel(target.team, mm.ViewTeam));
                    // Hull percentage is rounded up and kept within 0..100. Health 37.2 of 80
                    // gives 46.5, shown as 47. The Max(1) keeps a zero maxHealth from dividing by
                    // zero.
                    int pct = Mathf.Clamp(Mathf.CeilToInt(target.Health / Mathf.Max(1f, target.maxHealth) * 100f), 0, 100);
                    string tagline = tr != null ? tr.score + " pts  -  " + tr.kills + " kills  -  " + tr.deaths + " deaths" : "";
                    followText.text = "FOLLOWING: <color=#" + side + ">" + who + "</color>  " + tagline + "  -  hull " + pct + "%" +
                        "\n<size=70%>[drag] look   [F] next   [ESC] free look</size>";
                }
                else followText.text = "";
            }
            hintText.text = (spectating || gun) ? "" : FlyHint;

            var plane = mm.PlayerPlane;
            // Instruments and the crosshair are drawn only for a living plane that is not being
            // spectated.
            if (!spectating && plane != null && !plane.GetComponent<Damageable>().Dead)
            {
                var pc = plane.GetComponent<PlaneController>();
                var bb = plane.GetComponent<BombBay>();
                var dmg = plane.GetComponent<Damageable>();
                // Height above the terrain directly below, not above sea level.
                float agl = plane.transform.position.y - BattleCatalog.TerrainHeight(plane.transform.position.x, plane.transform.position.z);
                // Speed times 3.6 is shown as km/h, so 50 becomes "180 km/h". Hull is rounded up
                // as a percentage of maxHealth.
                flightText.text =
                    "SPEED  " + (pc.speed * 3.6f).ToString("0") + " km/h\n" +
                    "ALT    " + agl.ToString("0") + " m\n" +
                    "POWER  " + (pc.throttle * 100f).ToString("0") + "%\n" +
                    "BOMBS  " + bb.bombs + "     HULL  " + Mathf.CeilToInt(dmg.Health / dmg.maxHealth * 100f) + "%\n" +
                    "KILLS  " + mm.PlayerRec.kills + "   SCORE  " + mm.PlayerRec.score;

                // pin the sight over the point 350 m ahead of the nose
                Vector3 sight = plane.transform.position + plane.transform.forward * 350f;
                // A positive screen z means the point is in front of the camera. Behind the camera
                // the crosshair is hidden, not drawn mirrored.
                var sp = Camera.main.WorldToScreenPoint(sight);
                crosshair.gameObject.SetActive(sp.z > 0);
                crosshair.position = new Vector3(sp.x, sp.y, 0);
                // A negative OutOfBoundsLeft means the plane is inside the field. Otherwise the
                // seconds are rounded up, so 4.2 shows "Turn back - 5".
                centreText.text = mm.OutOfBoundsLeft >= 0f
                    ? "<color=#E8B04A>LEAVING THE BATTLEFIELD</color>\n<size=36>Turn back - " + Mathf.CeilToInt(mm.OutOfBoundsLeft) + "</size>"
                    : "";
            }
            else
            {
                crosshair.gameObject.SetActive(false);
                // Only a pilot in a live round sees the respawn countdown, with the seconds
                // rounded up.
                if (mm.State == MatchState.Playing && !spectating && !gun)
                    centreText.text = "SHOT DOWN\n<size=36>Respawning in " + Mathf.CeilToInt(mm.RespawnIn) + "</size>";
                else centreText.text = "";
            }

            // kill feed
            var sb = new System.Text.StringBuilder();
            // Lines older than seven seconds are dropped before drawing. The rest are coloured by
            // their team relative to the viewer.
            feed.RemoveAll(f => Time.time - f.time > 7f);
            foreach (var f in feed)
                sb.AppendLine("<color=#" + ColorUtility.ToHtmlStringRGB(WWTheme.Rel(f.team, view)) + ">" + f.text + "</color>");
            feedText.text = sb.ToString();

            // scoring pop-up, repeats of the same label stack
            float age = Time.time - popAt;
            // The popup lasts 2.2 s after the last score. Alpha is Clamp01(2.2 - age): full until
            // 1.2 s, 0.5 at 1.7 s, then gone.
            popupText.text = age < 2.2f ? "+" + popPts + " " + popLabel + (popCount > 1 ? "  x" + popCount : "") : "";
            if (age < 2.2f) popupText.color = new Color(1f, 0.86f, 0.35f, Mathf.Clamp01(2.2f - age));

            // The end page text is refreshed every frame, so the next-battle countdown keeps
            // ticking.
            if (mm.State == MatchState.Ended) DrawEnd(mm);
        }

        /// <summary>
        /// Sets the select page heading, start button and back button for network play each frame.
        /// A client of a player-hosted lobby gets a disabled "WAITING FOR HOST" button.
        /// </summary>
        void UpdateSelectNet(MatchManager mm, NetMode net)
        {
            bool playing = mm.State == MatchState.Playing;
            selHeader.text = playing ? "BATTLE IN PROGRESS" : net == NetMode.Host ? "YOUR LOBBY" :
                net == NetMode.Client && NetSession.I.ServerIsDedicated ? "CHOOSE YOUR SIDE AND AIRCRAFT" : "LOBBY";
            if (playing)
            {
                WWTheme.SetText(startBtn, "ENTER BATTLE");
                startBtn.interactable = true;
            }
            else if (net == NetMode.Host)
            {
                WWTheme.SetText(startBtn, "START MATCH");
                startBtn.interactable = true;
            }
            else if (net == NetMode.Client && NetSession.I.ServerIsDedicated)
            {
                WWTheme.SetText(startBtn, "ENTER BATTLE");
                startBtn.interactable = true;
            }
            else
            {
                WWTheme.SetText(startBtn, "WAITING FOR HOST");
                startBtn.interactable = false;
            }
            WWTheme.SetText(backBtn, playing ? "KEEP WATCHING" : "LEAVE");
        }

        /// <summary>
        /// Fills the scoreboard: time left, the viewer's side in the left column and the enemy on
        /// the right, and each side's losses by target kind in the footer.
        /// </summary>
        void DrawScoreboard(MatchManager mm)
        {
            string Loss(Team tm) =>
                TeamInfo.Name(tm) + " lost  " + BattleStats.Count(tm, TargetKind.Soldier) + " infantry  " +
                BattleStats.Count(tm, TargetKind.Tank) + " tanks  " + BattleStats.Count(tm, TargetKind.Gun) +
                " guns  " + BattleStats.Count(tm, TargetKind.Plane) + " aircraft";

            var view = mm.ViewTeam;
            Team playerSide = view == Team.Neutral ? Team.Allies : view;
            Team enemySide = TeamInfo.Opposite(playerSide);
            int left = Mathf.Max(0, Mathf.CeilToInt(mm.TimeLeft));
            sbTitle.text = "SCOREBOARD     <size=34><color=#C8A04A>" + (left / 60) + ":" + (left % 60).ToString("00") + " left</color></size>";
            for (int col = 0; col < 2; col++)
            {
                var t = col == 0 ? playerSide : enemySide;
                string html = ColorUtility.ToHtmlStringRGB(WWTheme.Rel(t, view));
                // A Neutral viewer gets no YOUR SIDE or ENEMY tag.
                string mark = view == Team.Neutral ? "" : (t == view ? "   <size=24>YOUR SIDE</size>" : "   <size=24>ENEMY</size>");
                sbHead[col].text = "<color=#" + html + ">" + TeamInfo.Name(t).ToUpper() + "  " + mm.TeamScore(t) + "</color>" + mark;
                // Up to 14 players per side, highest score first. Anyone beyond that is not shown.
                var rows = mm.Records.Where(r => r.team == t).OrderByDescending(r => r.score).Take(14).ToList();
                var names = new System.Text.StringBuilder();
                var kills = new System.Text.StringBuilder();
                var dths = new System.Text.StringBuilder();
                var sc = new System.Text.StringBuilder();
                foreach (var r in rows)
                {
                    // The local player's row is yellow with a "> " marker. Human names are bold
                    // and others italic.
                    bool me = mm.PlayerRec != null && r == mm.PlayerRec;
                    string open = me ? "<color=#FFF266>" : "<color=#" + html + ">";
                    string close = "</color>";
                    names.AppendLine(open + (me ? "> " : "") + (r.isHuman ? "<b>" + r.name + "</b>" : "<i>" + r.name + "</i>") + close);
                    kills.AppendLine(open + r.kills + close);
                    dths.AppendLine(open + r.deaths + close);
                    sc.AppendLine(open + r.score + close);
                }
                sbName[col].text = names.ToString();
                sbKills[col].text = kills.ToString();
                sbDeaths[col].text = dths.ToString();
                sbScore[col].text = sc.ToString();
            }
            sbFoot.text = Loss(playerSide) + "\n" + Loss(enemySide);
        }

        // Next battle countdown, blank when none is running
        static string NextBattleLine(MatchManager mm)
        {
            // A negative value means no next battle is scheduled, so nothing is added. Otherwise
            // the seconds are rounded up, so 3.2 shows "Next battle in 4", and 0 or less shows
            // "starting".
            float nb = mm.NextBattleIn;
            if (nb < 0f) return "";
            int s = Mathf.CeilToInt(nb);
            return s <= 0 ? "\n<size=34>Next battle starting...</size>" : "\n<size=34>Next battle in <b>" + s + "</b></size>";
        }

        void DrawEnd(MatchManager mm)
        {
            // The result is judged from PlayerTeam. A Neutral winner is a stalemate.
            string result = mm.Winner == Team.Neutral ? "STALEMATE" :
                            mm.Winner == mm.PlayerTeam ? "VICTORY" : "DEFEAT";
            string verdict = mm.Winner == Team.Neutral ? "The lines hold." : TeamInfo.Name(mm.Winner) + " carry the day.";
            var me = mm.PlayerRec;
            // The player's own line is left blank when there is no record. The next-battle
            // countdown is added only in network games.
            endText.text = "<size=84><b>" + result + "</b></size>\n" + verdict +
                "\n<size=32>" + (me != null ? "Your score " + me.score + "   Kills " + me.kills + "   Deaths " + me.deaths : "") + "</size>" +
                (NetSession.I != null && NetSession.I.Mode != NetMode.Standalone ? NextBattleLine(mm) : "");
        }
    }
}
