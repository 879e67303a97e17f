using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace WWFlyers.Net
{
    /// <summary>
    /// The game's network session over one UdpClient, and its chat channel. A host or a
    /// dedicated server (-server) listens on UDP 7778 and runs the match; a client flies its own
    /// plane and shows the rest from the server's snapshots. State is resent periodically, so a
    /// lost datagram heals with the next; events are sent once. Standalone it only carries chat.
    /// </summary>
    public class NetSession : MonoBehaviour
    {
        public const int Port = 7778;
        const float Silence = 10f, StateEvery = 0.05f, MatchEvery = 0.5f, KeepEvery = 1f;

        public static NetSession I { get; private set; }
        public static bool IsClientMode => I != null && I.Mode == NetMode.Client;
        /// <summary>Started headless as a dedicated server (-server).</summary>
        public static bool CommandLineServer => HasArg("-server");
        public static event Action<ChatMsg> ChatReceived;
        public static event Action LobbyChanged;
        public static event Action<string> ClientConnectionLost;

        public NetMode Mode { get; private set; }
        public bool Connected { get; private set; }
        public bool ServerIsDedicated { get; private set; }
        public string LastError { get; private set; }

        UdpClient udp;
        // server: every client by its address, and when it was last heard
        readonly Dictionary<IPEndPoint, Human> peers = new Dictionary<IPEndPoint, Human>();
        readonly Dictionary<Human, float> heard = new Dictionary<Human, float>();
        // client: the server's lobby list and the netId of our own plane or gun
        readonly List<LobbyPlayer> lobby = new List<LobbyPlayer>();
        string myName;
        ushort ownNetId;
        float lastHeard, nextState, nextMatch, nextKeep;

        void Awake() { I = this; }

        void Start() { if (CommandLineServer) StartCoroutine(Serve()); }

        /// <summary>The dedicated server: server.cfg's settings, then hosting.</summary>
        IEnumerator Serve()
        {
            // One frame on, so server.cfg's friendly fire outlasts the saved preference GameUI.Start loads.
            yield return null;
            // server.cfg in the working folder, else beside the executable
            var cfg = ServerConfig.Load(System.IO.File.Exists(ServerConfig.FileName) ? ServerConfig.FileName
                : System.IO.Path.Combine(AppContext.BaseDirectory, ServerConfig.FileName));
            var mm = MatchManager.I;
            mm.teamSize = cfg.teamSize;
            mm.roundSeconds = cfg.matchMinutes * 60f;
            mm.scoreLimit = cfg.scoreLimit;
            MatchRules.FriendlyFire = cfg.friendlyFire;
            if (!StartHost(null)) Debug.LogWarning(LastError);
        }

        void OnEnable() { BattleStats.Feed += OnFeed; BattleStats.Scored += OnScored; }

        void OnDisable() { BattleStats.Feed -= OnFeed; BattleStats.Scored -= OnScored; }

        void OnDestroy() { Stop(); }

        /// <summary>The word after a command-line flag, or null when the flag is absent.</summary>
        public static string ArgValue(string flag)
        {
            string[] args = Environment.GetCommandLineArgs();
            int i = Array.IndexOf(args, flag);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        }

        public static bool HasArg(string flag) => Array.IndexOf(Environment.GetCommandLineArgs(), flag) >= 0;

        /// <summary>Shows a line in everyone's chat (kind 1 bot, 2 system); the server passes it on.</summary>
        public static void Post(string from, byte kind, Team team, string text)
        {
            I?.Broadcast(Msg.Chat, 0, from, kind, text);
            ChatReceived?.Invoke(new ChatMsg { from = from, kind = kind, text = text });
        }

        /// <summary>The local player said something: to the server, or posted here for the bots to hear.</summary>
        public static void SendChatFromLocal(string text)
        {
            var mm = MatchManager.I;
            Human me = mm != null ? mm.Local : null;
            string name = me != null ? me.name : "Pilot";
            if (IsClientMode) { I.Send(Msg.Chat, name, 0, text); return; }
            Post(name, 0, me != null ? me.team : Team.None, text);
            BotTaunts.OnHumanChat(name, text);
        }

        /// <summary>Opens the lobby on UDP 7778; a null name is the dedicated server, with no local player.</summary>
        public bool StartHost(string playerName)
        {
            Stop();
            try { udp = new UdpClient(Port); }
            catch (SocketException e)
            {
                LastError = "Cannot open UDP port " + Port + ": " + e.Message;
                return false;
            }
            Mode = NetMode.Host;
            Debug.Log("Listening on UDP port " + Port);
            MatchManager.I.OpenLobby(playerName);
            return true;
        }

        /// <summary>Starts asking the server in; Connected turns true when it welcomes us.</summary>
        public bool StartClient(string address, string playerName, ushort port)
        {
            Stop();
            IPAddress ip;
            try
            {
                if (!IPAddress.TryParse(address, out ip))
                    ip = Array.Find(Dns.GetHostAddresses(address), a => a.AddressFamily == AddressFamily.InterNetwork);
                if (ip == null) throw new SocketException((int)SocketError.HostNotFound);
                udp = new UdpClient(ip.AddressFamily);
                udp.Connect(ip, port);
            }
            catch (SocketException)
            {
                LastError = "Cannot find the server \"" + address + "\".";
                udp = null;
                return false;
            }
            Mode = NetMode.Client;
            myName = playerName;
            lastHeard = Time.unscaledTime;
            nextKeep = 0f;
            return true;
        }

        /// <summary>Says goodbye and closes the socket; back to standalone. A join given up before the
        /// server answered (cancelled, or no answer in 10 s) goes back to the Join page.</summary>
        public void Stop()
        {
            if (udp == null) return;
            bool joining = Mode == NetMode.Client && !Connected;
            if (Mode == NetMode.Host) Broadcast(Msg.Bye, 0);
            else Send(Msg.Bye);
            udp.Close();
            udp = null;
            peers.Clear();
            heard.Clear();
            lobby.Clear();
            ownNetId = 0;
            Mode = NetMode.Standalone;
            Connected = ServerIsDedicated = false;
            PuppetWorld.Clear();
            if (joining) ClientConnectionLost?.Invoke(Time.unscaledTime - lastHeard >= Silence ? "No answer from the server." : "");
        }

        public void HostStartMatch() { MatchManager.I.StartRound(); PushLobby(); }

        /// <summary>Asks to be deployed with the last choice sent.</summary>
        public void EnterBattle()
        {
            if (Mode == NetMode.Client) Send(Msg.Enter);
            else { MatchManager.I.EnterBattle(MatchManager.I.Local); PushLobby(); }
        }

        /// <summary>The server resends the lobby list to every client (and refreshes its own).</summary>
        public void PushLobby()
        {
            if (Mode != NetMode.Host) return;
            var rows = new List<object[]>();
            foreach (var p in GetLobbyPlayers()) rows.Add(new object[] { p.name, p.host, p.spectate, p.team, p.role });
            Broadcast(Msg.Lobby, 0, rows);
            LobbyChanged?.Invoke();
        }

        public void SetLobbyChoice(Team team, int planeIdx, bool spectate, PlayerRole role)
        {
            var me = MatchManager.I.Local;
            if (Mode == NetMode.Client)
            {
                me.team = team; me.planeIdx = planeIdx; me.spectate = spectate; me.role = role;
                Send(Msg.Choice, team, planeIdx, spectate, role);
            }
            else if (MatchManager.I.SetChoice(me, team, planeIdx, spectate, role)) PushLobby();
        }

        public IEnumerable<LobbyPlayer> GetLobbyPlayers()
        {
            if (Mode == NetMode.Client) return lobby;
            var list = new List<LobbyPlayer>();
            foreach (var h in MatchManager.I.AllHumans())
                list.Add(new LobbyPlayer { name = h.name, host = h.isHost, spectate = h.spectate, team = (byte)h.team, role = (byte)h.role });
            return list;
        }

        public void SendBomb() { Send(Msg.Bomb); }

        public void SendGunFire() { Send(Msg.GunFire); }

        void Update()
        {
            if (udp == null) return;
            Receive();
            float now = Time.unscaledTime;
            if (Mode == NetMode.Host) ServerTick(now);
            else if (udp != null) ClientTick(now);
        }

        void Receive()
        {
            try
            {
                // A refused datagram shows as an error, which Receive then throws.
                while (udp != null && (udp.Client.Poll(0, SelectMode.SelectRead) || udp.Client.Poll(0, SelectMode.SelectError)))
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = udp.Receive(ref from);
                    object[] f;
                    Msg type;
                    try { f = NetCodec.Decode(data, out type); }
                    catch (Exception) { continue; }   // not one of ours
                    if (Mode == NetMode.Host) OnServerMsg(from, type, f);
                    else OnClientMsg(type, f);
                }
            }
            catch (SocketException e)
            {
                // A server hears this when a client's port has gone; its silence drops it.
                if (Mode == NetMode.Client)
                    Lose(e.SocketErrorCode != SocketError.ConnectionRefused ? "Network error: " + e.Message
                        : Connected ? "Lost the connection: the server has stopped." : "The server refused the connection.");
            }
        }

        // ---------------------------------------------------------------- server

        void ServerTick(float now)
        {
            foreach (var p in new List<KeyValuePair<IPEndPoint, Human>>(peers))
                if (now - heard[p.Value] > Silence) Drop(p.Key, " timed out");
            if (now >= nextState)
            {
                nextState = now + StateEvery;
                var rows = new List<object[]>();
                foreach (var d in Damageable.All)
                    if (d != null && !d.Dead && d.netId != 0)
                        rows.Add(new object[] { d.netId, d.kind, d.team, PuppetWorld.ArtOf(d), d.transform.position, d.transform.rotation,
                            d.Health / d.maxHealth, d.displayName, d.TryGetComponent<Owner>(out var o) ? o.rec.id : d.recId });
                Broadcast(Msg.Snapshot, 0, rows);
            }
            if (now >= nextMatch)
            {
                nextMatch = now + MatchEvery;
                foreach (var p in peers) SendTo(p.Key, Msg.Match, MatchFields(p.Value));
            }
            if (now >= nextKeep) { nextKeep = now + KeepEvery; PushLobby(); }
        }

        object[] MatchFields(Human h)
        {
            var mm = MatchManager.I;
            var f = new List<object> { mm.State, mm.TimeLeft, mm.NextBattleIn, mm.Winner, mm.TeamScore(Team.Allies),
                mm.TeamScore(Team.Central), mm.RespawnLeft(h), mm.OutOfBoundsLeftFor(h), UnitOf(h), h.rec != null ? h.rec.id : 0 };
            foreach (int n in BattleStats.Lost) f.Add(n);
            var recs = new List<object[]>();
            foreach (var r in mm.Records) recs.Add(new object[] { r.id, r.name, r.team, r.isHuman, r.score, r.kills, r.deaths });
            f.Add(recs);
            return f.ToArray();
        }

        static ushort UnitOf(Human h)
        {
            var d = h.plane != null ? h.dmg : h.gun != null ? h.gun.GetComponent<Damageable>() : null;
            return d != null && !d.Dead ? d.netId : (ushort)0;
        }

        void OnServerMsg(IPEndPoint from, Msg type, object[] f)
        {
            var mm = MatchManager.I;
            peers.TryGetValue(from, out Human h);
            bool joined = h == null && type == Msg.Hello;
            if (joined)
            {
                h = mm.AddHuman((string)f[0]);
                peers[from] = h;
                Debug.Log(h.name + " joined from " + from);
            }
            if (h == null) return;
            heard[h] = Time.unscaledTime;
            PlayerGun gun = h.gun != null ? h.gun.GetComponent<PlayerGun>() : null;
            switch (type)
            {
                case Msg.Hello: SendTo(from, Msg.Welcome, h.id, CommandLineServer); break;
                case Msg.Choice:
                    if (mm.SetChoice(h, (Team)(byte)f[0], (byte)f[1], (bool)f[2], (PlayerRole)(byte)f[3])) PushLobby();
                    break;
                case Msg.Enter: mm.EnterBattle(h); PushLobby(); break;
                case Msg.PlaneState:
                    // A state sent from a plane the server no longer has (before a respawn or a new round) is dropped.
                    if (h.dmg == null || (ushort)f[3] != h.dmg.netId) break;
                    h.tgtPos = (Vector3)f[0];
                    h.tgtRot = (Quaternion)f[1];
                    h.haveState = true;
                    h.noStateSince = -1f;
                    if (h.guns != null) h.guns.firing = (bool)f[2];
                    break;
                case Msg.GunAim: if (gun != null) gun.ApplyRemote((float)f[0], (float)f[1]); break;
                case Msg.GunFire: if (gun != null) gun.TryFireRemote(); break;
                case Msg.Bomb: if (h.bay != null) h.bay.Drop(); break;
                case Msg.Chat: Post(h.name, 0, h.team, (string)f[2]); BotTaunts.OnHumanChat(h.name, (string)f[2]); break;
                case Msg.Bye: Drop(from, " left"); break;
            }
            if (!joined) return;
            BotTaunts.OnHumanJoined(h.name);
            PushLobby();
        }

        void Drop(IPEndPoint ep, string why)
        {
            Human h = peers[ep];
            peers.Remove(ep);
            heard.Remove(h);
            MatchManager.I.RemoveHuman(h);
            Debug.Log(h.name + why);
            PushLobby();
        }

        void OnFeed(string text, Team team)
        {
            if (Mode == NetMode.Host) Broadcast(Msg.Feed, 0, text, team);
        }

        // A remote human's score pop-up goes to that human only.
        void OnScored(Owner attacker, string label, int pts)
        {
            foreach (var p in peers)
                if (p.Value.rec == attacker.rec) SendTo(p.Key, Msg.Scored, label, pts);
        }

        /// <summary>Server only: sends a message to every client but the one flying or manning exceptNetId.</summary>
        internal void Broadcast(Msg type, ushort exceptNetId, params object[] fields)
        {
            if (Mode != NetMode.Host || peers.Count == 0) return;
            byte[] data = NetCodec.Encode(type, fields);
            foreach (var p in peers)
                if (exceptNetId == 0 || UnitOf(p.Value) != exceptNetId) Transmit(data, p.Key);
        }

        void SendTo(IPEndPoint ep, Msg type, params object[] fields) { Transmit(NetCodec.Encode(type, fields), ep); }

        // ---------------------------------------------------------------- client

        void Send(Msg type, params object[] fields) { Transmit(NetCodec.Encode(type, fields), null); }

        // Errors are not raised here: a refused datagram shows up on the next receive.
        void Transmit(byte[] data, IPEndPoint ep)
        {
            try
            {
                if (ep == null) udp.Send(data, data.Length);
                else udp.Send(data, data.Length, ep);
            }
            catch (SocketException) { }
        }

        void ClientTick(float now)
        {
            var mm = MatchManager.I;
            if (!Connected)
            {
                if (now >= nextKeep) { nextKeep = now + KeepEvery; Send(Msg.Hello, myName); }
                return;
            }
            if (now - lastHeard > Silence) { Lose("Lost the connection to the server: no answer for " + Silence + " seconds."); return; }
            if (now >= nextState)
            {
                nextState = now + StateEvery;
                var plane = mm.PlayerPlane;
                if (plane != null)
                    Send(Msg.PlaneState, plane.transform.position, plane.transform.rotation, mm.Local.guns.firing, mm.Local.dmg.netId);
                else if (PlayerGun.Local != null) Send(Msg.GunAim, PlayerGun.Local.Yaw, PlayerGun.Local.Pitch);
            }
            if (now >= nextKeep) { nextKeep = now + KeepEvery; Send(Msg.Hello, myName); }   // still here
        }

        void OnClientMsg(Msg type, object[] f)
        {
            var mm = MatchManager.I;
            lastHeard = Time.unscaledTime;
            if (type == Msg.Welcome && !Connected)
            {
                Connected = true;
                ServerIsDedicated = (bool)f[1];
                mm.ClientJoined((int)f[0], myName);
            }
            // Once the local player has left (BackToMenu), nothing more is taken in.
            if (!Connected || mm.Local == null) return;
            switch (type)
            {
                case Msg.Lobby:
                    lobby.Clear();
                    foreach (var r in (List<object[]>)f[0])
                        lobby.Add(new LobbyPlayer { name = (string)r[0], host = (bool)r[1], spectate = (bool)r[2], team = (byte)r[3], role = (byte)r[4] });
                    LobbyChanged?.Invoke();
                    break;
                case Msg.Match:
                    ownNetId = (ushort)f[8];
                    for (int i = 0; i < 15; i++) BattleStats.Lost[i / 5, i % 5] = (int)f[10 + i];
                    mm.ClientApply((MatchState)(byte)f[0], (float)f[1], (float)f[2], (Team)(byte)f[3], (int)f[4], (int)f[5],
                        (float)f[6], (float)f[7], (int)f[9], (List<object[]>)f[25]);
                    break;
                case Msg.Snapshot: mm.ClientOwnUnit(PuppetWorld.Apply((List<object[]>)f[0], ownNetId)); break;
                case Msg.Boom: PuppetWorld.Boom((Vector3)f[0], (byte)f[1], (bool)f[2]); break;
                case Msg.Launch:
                    var shell = PuppetWorld.LaunchVisual((Vector3)f[0], (Vector3)f[1], (byte)f[2]);
                    if ((ushort)f[3] != 0 && (ushort)f[3] == ownNetId) PlayerGun.NotifyFired(shell);
                    break;
                case Msg.Shot:
                    var v = (Vector3)f[1];
                    Tracer.FireVisual((Vector3)f[0], v.normalized, v.magnitude, (float)f[2]);
                    break;
                case Msg.Feed: BattleStats.RaiseFeed((string)f[0], (Team)(byte)f[1]); break;
                case Msg.Scored: BattleStats.RaiseLocalScored((string)f[0], (int)f[1]); break;
                case Msg.Chat: ChatReceived?.Invoke(new ChatMsg { from = (string)f[0], kind = (byte)f[1], text = (string)f[2] }); break;
                case Msg.Bye: Lose("The server closed the game."); break;
            }
        }

        /// <summary>The server is gone: back to the menu, and the Join page says why.</summary>
        void Lose(string reason)
        {
            Debug.Log(reason);
            Stop();
            MatchManager.I.BackToMenu();
            ClientConnectionLost?.Invoke(reason);
        }
    }
}
