using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using WWFlyers.Net;
using InputKey = UnityEngine.InputSystem.Key;

namespace WWFlyers
{
    /// <summary>
    /// The chat box: bottom-left, shown while composing or for a while after someone
    /// says something, then fading out. Everything goes through the chat channel.
    /// </summary>
    public class ChatBox : MonoBehaviour
    {
        public static ChatBox Instance { get; private set; }

        /// <summary>True while the box is taking the player's keystrokes.</summary>
        public static bool IsComposing { get; private set; }

        /// <summary>Frame on which Esc closed the compose box. Stays -1 until that happens.</summary>
        public static int EscapeConsumedFrame { get; private set; } = -1;

        private const int MaxLines = 8;
        private const int MaxMessageLength = 120;
        private const int HistoryKeep = 20;
        private const float LingerSeconds = 12f;
        private const float FadeSeconds = 3f;
        private const float RepeatDelay = 0.35f;
        private const float RepeatRate = 0.04f;

        // Bot lines are warm orange and player lines cool blue-white so a sender is
        // obvious at a glance; a line that names you turns gold. The name tag is red
        // for a bot and green for a person.
        private static readonly Color BotColor = new Color(1f, 0.62f, 0.18f);
        private const string BotNameHex = "FF5447";
        private static readonly Color PlayerColor = new Color(0.847f, 0.871f, 0.914f);
        private const string PersonNameHex = "6BF26F";
        private static readonly Color SystemColor = new Color(0.65f, 0.85f, 0.65f);
        private static readonly Color MentionColor = new Color(1f, 0.86f, 0.35f);

        public enum Kind { Player, Bot, System }

        private readonly List<string> lines = new List<string>();
        private readonly List<string> sent = new List<string>();      // most recent last
        private readonly Dictionary<InputKey, float> repeatAt = new Dictionary<InputKey, float>();
        private string composing = "";
        private int caret;
        private int historyIndex = -1;
        private string historyDraft = "";
        private float lastMessageTime = -999f;
        private float caretBlink;
        private string completionToken;
        private int completionIndex;

        // Characters from the text-input callback, keyed by what the user typed (not
        // where Dvorak puts it) - see OnText.
        private readonly Queue<char> typed = new Queue<char>();

        private CanvasGroup group;
        private RectTransform panelRect;
        private TMP_Text history, composeLine;

        /// <summary>Built from the HUD scene, so there's no ChatBox prefab to wire up.</summary>
        public static ChatBox Create()
        {
            var go = new GameObject("ChatBox");
            return go.AddComponent<ChatBox>();
        }

        void Awake()
        {
            Instance = this;
            IsComposing = false;

            var canvasGo = new GameObject("ChatCanvas", typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup));
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30;
            var scaler = canvasGo.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;

            group = canvasGo.GetComponent<CanvasGroup>();
            group.alpha = 0f;
            group.blocksRaycasts = false;
            group.interactable = false;

            const float lowerLeftX = 24f, bottomY = 250f;
            var panelGo = new GameObject("ChatPanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            panelRect = (RectTransform)panelGo.transform;
            panelRect.SetParent(canvasGo.transform, false);
            panelRect.anchorMin = panelRect.anchorMax = panelRect.pivot = Vector2.zero;
            panelRect.anchoredPosition = new Vector2(lowerLeftX, bottomY);
            panelRect.sizeDelta = new Vector2(760, 236);
            var panel = panelGo.GetComponent<Image>();
            panel.color = new Color(0, 0, 0, 0.35f); // readable when the screen behind is bright
            panel.raycastTarget = false;

            var header = NewText(panelRect, "Header", new Vector2(12, 212), new Vector2(736, 20), 14);
            header.alignment = TextAlignmentOptions.TopLeft;
            header.richText = true;
            header.text = "<color=#FFD37A><b>Y</b> to chat</color>" +
                          "<color=#8A93A3>   ·   </color>" +
                          "<color=#FFD37A><b>@name</b></color>" +
                          "<color=#B8C0CC> to talk to someone</color>" +
                          "<color=#A9B1BE>   ·   Tab completes the name</color>";

            history = NewText(panelRect, "History", new Vector2(12, 34), new Vector2(736, 176), 17);
            history.alignment = TextAlignmentOptions.BottomLeft;
            history.richText = true;

            composeLine = NewText(panelRect, "Compose", new Vector2(12, 6), new Vector2(736, 26), 17);
            composeLine.alignment = TextAlignmentOptions.BottomLeft;
            composeLine.color = new Color(1f, 1f, 1f, 0.95f);
            composeLine.gameObject.SetActive(false); // only exists while typing
        }

        void OnEnable()
        {
            if (Keyboard.current != null) Keyboard.current.onTextInput += OnText;
            NetSession.ChatReceived += OnChatMsg;
            InputSystem.onDeviceChange += OnDeviceChange;
        }

        void OnDisable()
        {
            if (Keyboard.current != null) Keyboard.current.onTextInput -= OnText;
            NetSession.ChatReceived -= OnChatMsg;
            InputSystem.onDeviceChange -= OnDeviceChange;
            IsComposing = false;
        }

        void OnDeviceChange(InputDevice d, InputDeviceChange c)
        {
            if (d is Keyboard && c == InputDeviceChange.Added)
                ((Keyboard)d).onTextInput += OnText;
        }

        void OnText(char c)
        {
            if (IsComposing) typed.Enqueue(c);
        }

        /// <summary>One OS font for the whole box, looked up once; null if none is available.</summary>
        private static TMP_FontAsset oldSchoolFont;
        private static bool triedFont;
        private static TMP_FontAsset OldSchoolFont()
        {
            if (triedFont) return oldSchoolFont;
            triedFont = true;
            foreach (string family in new[] { "Times New Roman", "Georgia", "Palatino Linotype", "Book Antiqua", "Courier New" })
            {
                try
                {
                    var osFont = Font.CreateDynamicFontFromOSFont(family, 36);
                    if (osFont == null) continue;
                    var font = TMP_FontAsset.CreateFontAsset(osFont);
                    if (font != null)
                    {
                        oldSchoolFont = font;
                        break;
                    }
                }
                catch { /* missing on this machine */ }
            }
            return oldSchoolFont;
        }

        private static TMP_Text NewText(RectTransform parent, string name, Vector2 pos, Vector2 size, float fontSize)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            var t = go.AddComponent<TextMeshProUGUI>();
            // One family the whole box reads in - see OldSchoolFont.
            var oldSchool = OldSchoolFont();
            if (oldSchool != null) t.font = oldSchool;
            t.fontSize = fontSize;
            t.raycastTarget = false;
            t.text = "";
            t.enableWordWrapping = true;
            return t;
        }

        // --- Feed ---

        private void OnChatMsg(ChatMsg m)
        {
            // Kind 1 is a bot and kind 2 is a system line; a message with no sender is also shown
            // as a system line, whatever its kind says.
            Append(m.from, m.text, m.kind == 1 ? Kind.Bot : m.kind == 2 || string.IsNullOrEmpty(m.from) ? Kind.System : Kind.Player);
        }

        /// <summary>Adds a line. System lines have no name and use the pastel colour.</summary>
        public void Append(string who, string what, Kind kind)
        {
            // Empty or all-blank messages never reach the feed, so they neither take a slot nor
            // restart the linger timer.
            if (string.IsNullOrWhiteSpace(what)) return;
            // A callsign or the message itself quoting markup mustn't change what the box
            // says mid-line - strip the brackets rather than escaping tag by tag.
            what = Plain(what);
            who = Plain(who ?? "");

            string me = MatchManager.I != null && MatchManager.I.Local != null ? MatchManager.I.Local.name : "";
            // A line from yourself never counts as a mention, and with no local pilot (empty name)
            // nothing does.
            bool mention = kind != Kind.System && me.Length > 0 && who != me && Mentions(what, me);

            // Pilots' names get a colour of their own wherever they show up.
            what = LightNames(what);

            var color = kind == Kind.System ? SystemColor
                      : kind == Kind.Bot ? BotColor
                      : mention ? MentionColor
                      : PlayerColor;
            string tag = "<color=#" + (kind == Kind.Bot ? BotNameHex : PersonNameHex) + ">" + who + ":</color> ";
            string line = kind == Kind.System
                ? $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{what}</color>"
                : tag + $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{what}</color>";

            // Only bot lines and lines that name you ping: bots at 0.8 volume, mentions at 0.6.
            // With no main camera the sound plays at the world origin.
            if ((kind == Kind.Bot || mention) && FxLibrary.I != null && FxLibrary.I.notify != null)
                AudioSource.PlayClipAtPoint(FxLibrary.I.notify,
                    Camera.main != null ? Camera.main.transform.position : Vector3.zero,
                    kind == Kind.Bot ? 0.8f : 0.6f);

            lines.Add(line);
            while (lines.Count > MaxLines) lines.RemoveAt(0);
            history.text = string.Join("\n", lines);
            // Restarts the 12-second linger, so any new line brings the faded box back to full.
            lastMessageTime = Time.unscaledTime;
        }

        /// <summary>Whether a line calls this pilot by name.</summary>
        private static bool Mentions(string text, string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            string t = text.ToLowerInvariant(), n = name.ToLowerInvariant();
            // Case-insensitive substring match, so "Ace" also matches inside "space".
            if (t.Contains(n)) return true;
            // Or just the last word of the name, when it's long enough to mean something.
            int space = n.LastIndexOf(' ');
            // For "Red Baron" the last word "baron" has 5 letters and counts on its own; for "Jo
            // Li" the last word has 2 and doesn't. A one-word name gives space = -1, so only the
            // full-name test applies.
            return space >= 0 && n.Length - space - 1 >= 4 && t.Contains(n.Substring(space + 1));
        }

        /// <summary>
        /// This removes the brackets rather than escaping them, so "a&lt;b&gt;c" becomes "abc".
        /// </summary>
        private static string Plain(string s) => s.Replace("<", "").Replace(">", "");

        // Colours the first mention of each known pilot's name in a line - green for
        // a person, red for a bot.
        private string LightNames(string text)
        {
            var mgr = MatchManager.I;
            if (mgr == null) return text;
            foreach (var r in mgr.Records)
            {
                // Names shorter than 3 letters are skipped so short words aren't coloured all
                // through a line.
                if (string.IsNullOrEmpty(r.name) || r.name.Length < 3) continue;
                // Only the first match per pilot is coloured. A later pilot's name can still match
                // inside tag text that an earlier pass added.
                int i = text.IndexOf(r.name, System.StringComparison.OrdinalIgnoreCase);
                if (i < 0) continue;
                // Keeps the sender's own casing for the name rather than the record's.
                string saw = text.Substring(i, r.name.Length);
                text = text.Substring(0, i) + "<color=#" + (r.isHuman ? PersonNameHex : BotNameHex) + ">" + saw + "</color>" + text.Substring(i + r.name.Length);
            }
            return text;
        }

        // --- Keyboard ---

        // Chat opens in the lobby, during play or after the match, but not over the
        // pause menu or on a command-line server.
        private bool CanChat()
        {
            var mgr = MatchManager.I;
            if (mgr == null || NetSession.CommandLineServer) return false;
            if (GameUI.PauseOpen) return false;
            return mgr.State == MatchState.Playing || mgr.State == MatchState.Ended
                || mgr.State == MatchState.Lobby;
        }

        void Update()
        {
            HandleTyping();

            float age = Time.unscaledTime - lastMessageTime;
            float alpha;
            if (IsComposing || age < LingerSeconds) alpha = 1f;
            else alpha = Mathf.Clamp01(1f - (age - LingerSeconds) / FadeSeconds);
            // An empty feed stays invisible even inside the linger window, because lastMessageTime
            // starts at -999.
            if (lines.Count == 0 && !IsComposing) alpha = 0f;

            // Hidden before the match starts and behind menus, except in the lobby.
            var mgr = MatchManager.I;
            if (mgr != null)
            {
                if (mgr.State == MatchState.None ||
                    (GameUI.MenuUp && mgr.State != MatchState.Lobby))
                    alpha = 0f;
            }

            group.alpha = alpha;
        }

        // --- Typing ---

        private bool Pressed(InputKey k)
            => Keyboard.current is { } kb && kb[k].wasPressedThisFrame;

        private bool Held(InputKey k)
            => Keyboard.current is { } kb && kb[k].isPressed;

        /// <summary>Once on press, then repeating while held. No text-input callbacks fire
        /// for these keys, so they're polled rather than read from OnText.</summary>
        private bool Repeat(InputKey k)
        {
            // The first press fires at once, then waits 0.35 s before the first repeat, then
            // repeats every 0.04 s (25 per second) while held.
            if (Pressed(k)) { repeatAt[k] = Time.unscaledTime + RepeatDelay; return true; }
            if (!Held(k)) return false;
            // A key already held when composing began has no entry here, so it doesn't repeat
            // until pressed again.
            if (!repeatAt.TryGetValue(k, out float next) || Time.unscaledTime < next) return false;
            repeatAt[k] = Time.unscaledTime + RepeatRate;
            return true;
        }

        private void HandleTyping()
        {
            if (Keyboard.current == null) return;

            if (!IsComposing)
            {
                if (Pressed(InputKey.Y) && CanChat())
                {
                    // Opening clears typed, so the Y that opened the box isn't typed into it if
                    // its text event follows.
                    IsComposing = true;
                    composing = "";
                    caret = 0;
                    historyIndex = -1;
                    typed.Clear();
                    composeLine.gameObject.SetActive(true);
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
                return;
            }

            if (Pressed(InputKey.Escape))
            {
                // The box closes; the screen behind it doesn't.
                EscapeConsumedFrame = Time.frameCount;
                CloseCompose();
                return;
            }

            if (Pressed(InputKey.Enter) || Pressed(InputKey.NumpadEnter))
            {
                // The box closes before sending, so the line goes out with compose state already
                // reset.
                string text = composing.Trim();
                CloseCompose();
                if (text.Length > 0)
                {
                    Send(text);
                    // Repeating the last message doesn't add a second history entry; other repeats
                    // are kept. Only the newest 20 are stored.
                    if (sent.Count == 0 || sent[sent.Count - 1] != text) sent.Add(text);
                    while (sent.Count > HistoryKeep) sent.RemoveAt(0);
                }
                return;
            }

            // While Ctrl is held, arrows jump by word and any queued typed characters are dropped.
            bool ctrl = Held(InputKey.LeftCtrl) || Held(InputKey.RightCtrl);

            if (Repeat(InputKey.LeftArrow))
            {
                caret = ctrl ? WordLeft(caret) : Mathf.Max(0, caret - 1);
                ResetCompletion();
            }
            if (Repeat(InputKey.RightArrow))
            {
                caret = ctrl ? WordRight(caret) : Mathf.Min(composing.Length, caret + 1);
                ResetCompletion();
            }
            if (Pressed(InputKey.Home)) { caret = 0; ResetCompletion(); }
            if (Pressed(InputKey.End)) { caret = composing.Length; ResetCompletion(); }
            if (Repeat(InputKey.Delete) && caret < composing.Length) { composing = composing.Remove(caret, 1); ResetCompletion(); }

            if (Pressed(InputKey.UpArrow) && sent.Count > 0)
            {
                // The first Up saves the unsent draft, and Down past the newest entry restores it.
                if (historyIndex < 0) { historyDraft = composing; historyIndex = sent.Count - 1; }
                else historyIndex = Mathf.Max(0, historyIndex - 1);
                composing = sent[historyIndex];
                caret = composing.Length;
                ResetCompletion();
            }
            if (Pressed(InputKey.DownArrow) && historyIndex >= 0)
            {
                historyIndex++;
                if (historyIndex >= sent.Count) { composing = historyDraft; historyIndex = -1; }
                else composing = sent[historyIndex];
                caret = composing.Length;
                ResetCompletion();
            }

            // Line breaks in the clipboard become spaces so a paste stays one line. typed is
            // cleared so the V isn't inserted as well.
            if (ctrl && Pressed(InputKey.V)) { Insert((GUIUtility.systemCopyBuffer ?? "").Replace("\r", " ").Replace("\n", " ")); typed.Clear(); }
            if (Pressed(InputKey.Tab)) CompleteMention();

            // Backspace deletes before the caret, and repeats while held.
            if (Repeat(InputKey.Backspace) && caret > 0) { composing = composing.Remove(caret - 1, 1); caret--; ResetCompletion(); }

            while (typed.Count > 0)
            {
                char c = typed.Dequeue();
                // Text-callback control characters are dropped here because Backspace, Tab and
                // Enter are already handled by polling above.
                if (c == '\b' || c == '\t' || c == '\n' || c == '\r' || char.IsControl(c)) continue;
                if (ctrl) continue; // ctrl+V arrives as a control character; don't also type it
                Insert(c.ToString());
            }

            caretBlink += Time.unscaledDeltaTime;
            string bar = (caretBlink % 1f) < 0.5f ? "|" : " ";
            // Kept in range because clipboard, history and completion all rewrite composing.
            caret = Mathf.Clamp(caret, 0, composing.Length);
            // noparse stops typed markup from styling the compose line; the caret bar sits between
            // the two halves so it shows in place. It blinks on for half a second and off for
            // half.
            composeLine.text = $"<color=#FFD37A>Say:</color> <noparse>{composing.Substring(0, caret)}</noparse>{bar}<noparse>{composing.Substring(caret)}</noparse>" +
                               $"<color=#6F7786><size=70%>   Tab @name · Up history · Ctrl+V paste</size></color>";
        }

        /// <summary>Type at the caret rather than the end, and not past the length limit
        /// however the text arrived (clipboard included).</summary>
        private void Insert(string text)
        {
            // Anything past 120 characters is cut off rather than refused: with 115 already typed,
            // a 10-character paste adds only 5.
            int room = MaxMessageLength - composing.Length;
            if (room <= 0 || string.IsNullOrEmpty(text)) return;
            if (text.Length > room) text = text.Substring(0, room);
            composing = composing.Insert(caret, text);
            caret += text.Length;
            ResetCompletion();
        }

        private void CloseCompose()
        {
            IsComposing = false;
            composeLine.gameObject.SetActive(false);
            composing = "";
            typed.Clear();
            // Give the keyboard back to the actions, not the menu cursor.
            var mgr = MatchManager.I;
            if (mgr != null && mgr.PlayerControlled)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        /// <summary>Goes out on the chat channel.</summary>
        private void Send(string text)
        {
            NetSession.SendChatFromLocal(text);
        }

        private int WordLeft(int from)
        {
            int i = Mathf.Clamp(from, 0, composing.Length);
            while (i > 0 && composing[i - 1] == ' ') i--;
            while (i > 0 && composing[i - 1] != ' ') i--;
            return i;
        }

        private int WordRight(int from)
        {
            int i = Mathf.Clamp(from, 0, composing.Length);
            while (i < composing.Length && composing[i] != ' ') i++;
            while (i < composing.Length && composing[i] == ' ') i++;
            return i;
        }

        private void ResetCompletion() { completionToken = null; completionIndex = 0; }

        /// <summary>Completes the @name ending at the caret against the pilots in the
        /// match, rotating through matches on repeated presses.</summary>
        private void CompleteMention()
        {
            // Searches back from the character just before the caret, so "@" must be inside the
            // current text.
            int at = composing.LastIndexOf('@', Mathf.Max(0, caret - 1));
            if (at < 0 || at >= caret) return;
            // The text between @ and the caret is the prefix, fixed on the first Tab; later Tabs
            // keep the same prefix even though the line now holds a full name.
            string prefix = composing.Substring(at + 1, caret - at - 1);
            if (completionToken == null) { completionToken = prefix; completionIndex = 0; }
            else completionIndex++;

            var matches = new List<string>();
            var mgr = MatchManager.I;
            if (mgr != null)
                foreach (var r in mgr.Records)
                    if (r.name.StartsWith(completionToken, System.StringComparison.OrdinalIgnoreCase)) matches.Add(r.name);
            if (matches.Count == 0) return;
            // Wraps around with modulo, so repeated Tabs cycle through every pilot matching the
            // prefix.
            string full = matches[completionIndex % matches.Count];
            composing = composing.Substring(0, at) + "@" + full + " " + composing.Substring(caret);
            // The caret lands after the inserted name and its trailing space, so typing continues
            // straight after.
            caret = at + 1 + full.Length + 1;
        }
    }
}
