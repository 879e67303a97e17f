using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>
    /// The match: the round's clock and score limit, every pilot's record, the humans and the
    /// bots that fill both sides, respawns, the battle area, and the camera for the local
    /// player's role.
    /// </summary>
    public class MatchManager : MonoBehaviour {
        public static MatchManager I { get; private set; }
        /// <summary>True once the round has ended: nothing scores, the soldiers salute.</summary>
        public static bool RoundOver => I != null && I.State == MatchState.Ended;

        public float boundsX = 800f, boundsZ = 1050f;
        public float roundSeconds = 600f;
        public int scoreLimit = 4000;
        public int teamSize = 6;
        public float respawnDelay = 5f;
        public float outOfBoundsSeconds = 8f;

        static readonly string[] AlliedNames = { "Albert Ball", "Mick Mannock", "Billy Bishop", "James McCudden",
            "Rene Fonck", "Georges Guynemer", "Eddie Rickenbacker", "William Barker", "Frank Luke", "Charles Nungesser" };
        static readonly string[] CentralNames = { "Manfred von Richthofen", "Ernst Udet", "Werner Voss", "Oswald Boelcke",
            "Max Immelmann", "Erich Loewenhardt", "Josef Jacobs", "Rudolf Berthold", "Godwin Brumowski", "Lothar von Richthofen" };

        readonly List<PilotRecord> records = new List<PilotRecord>();
        readonly List<Human> humans = new List<Human>();
        /// <summary>When each downed bot was shot down; it flies again respawnDelay later.</summary>
        readonly Dictionary<PilotRecord, float> botDownAt = new Dictionary<PilotRecord, float>();
        int nextRecId;
        ArmySpawner army;

        public MatchState State { get; private set; }
        public Human Local { get; private set; }
        public PilotRecord PlayerRec => Local?.rec;
        public GameObject PlayerPlane => Local?.plane;
        public Team PlayerTeam => Local != null ? Local.team : Team.None;
        /// <summary>The side the screen is drawn for; a spectator sees both sides alike.</summary>
        public Team ViewTeam => IsSpectating ? Team.None : PlayerTeam;
        /// <summary>None on a draw.</summary>
        public Team Winner { get; private set; }
        public bool IsSpectating => Local != null && Local.spectate;
        public bool IsGunner => Local != null && !Local.spectate && Local.role == PlayerRole.Gunner;
        /// <summary>The local player is flying or manning a gun in a live round.</summary>
        public bool PlayerControlled => State == MatchState.Playing && Local != null && !Local.spectate && (Local.plane != null || Local.gun != null);
        public float TimeLeft { get; private set; }
        /// <summary>Seconds until the local player's next plane or gun; 0 when not waiting.</summary>
        public float RespawnIn => RespawnLeft(Local);
        /// <summary>Seconds left to turn back; -1 inside the battle area.</summary>
        public float OutOfBoundsLeft => OutOfBoundsLeftFor(Local);
        /// <summary>Seconds until the next networked round; -1 when none is coming.</summary>
        public float NextBattleIn { get; private set; } = -1f;
        public IEnumerable<PilotRecord> Records => records;
        public IEnumerable<Human> AllHumans() => humans;
        public int TeamScore(Team t) => BattleStats.TeamScore[(int)t];

        ArmySpawner Army => army != null ? army : army = FindObjectOfType<ArmySpawner>();

        void Awake() {
            I = this;
            BattleStats.Scored += OnScored;
        }

        void OnDestroy() {
            BattleStats.Scored -= OnScored;
            if (I == this) I = null;
        }

        void OnScored(Owner attacker, string label, int pts) {
            if (Local != null && attacker.rec == Local.rec) BattleStats.RaiseLocalScored(label, pts);
        }

        /// <summary>The single-player start: the local player takes the chosen side and role, and the round begins.</summary>
        public void StartMatch(Team team, int planeIdx, PlayerRole role) {
            humans.Clear();
            Local = new Human { name = PlayerPrefs.GetString("ww_name", "Pilot"), team = team, planeIdx = planeIdx, role = role, isLocal = true, isHost = true };
            humans.Add(Local);
            StartRound();
        }

        /// <summary>A fresh round: records for the humans and for the bots that fill each side, the armies, the clock, everyone deployed.</summary>
        public void StartRound() {
            ClearPlanes();
            records.Clear();
            botDownAt.Clear();
            nextRecId = 0;
            foreach (var h in humans) {
                h.rec = NewRecord(h.name, h.team, true);
                h.diedAt = h.oob = -1f;
                if (h.wantsIn) h.spectate = h.wantsIn = false;   // waited for a seat: flies this round
            }
            foreach (var t in new[] { Team.Allies, Team.Central }) {
                var names = t == Team.Allies ? AlliedNames : CentralNames;
                int first = Random.Range(0, names.Length);
                for (int i = humans.Count(h => h.team == t && !h.spectate); i < teamSize; i++) NewRecord(names[(first + i) % names.Length], t, false);
            }
            Army.Begin();
            Winner = Team.None;
            NextBattleIn = -1f;
            TimeLeft = roundSeconds;
            State = MatchState.Playing;
            foreach (var h in humans) if (!h.spectate) Deploy(h);
            foreach (var r in records) if (!r.isHuman) SpawnBot(r);
            ApplyCameras();
            Debug.Log("Round started");
        }

        PilotRecord NewRecord(string name, Team team, bool human) {
            var r = new PilotRecord { id = ++nextRecId, name = name, team = team, isHuman = human };
            records.Add(r);
            return r;
        }

        /// <summary>Puts a human into the battle: a fresh plane over its own lines, or a field cannon.</summary>
        void Deploy(Human h) {
            bool respawn = h.diedAt >= 0f;
            h.diedAt = h.oob = -1f;
            h.inBattle = true;
            h.haveState = false;
            h.noStateSince = -1f;
            if (h.role == PlayerRole.Gunner) {
                h.gun = Army.SpawnPlayerGun(h.team, h.rec, h.isLocal ? PlayerGun.Mode.Local : PlayerGun.Mode.Remote);
                h.dmg = h.gun.GetComponent<Damageable>();
                if (!respawn) BotTaunts.OnHumanJoined(h.name, gunner: true);
            } else {
                var defs = PlaneCatalog.I.ForTeam(h.team);
                h.plane = SpawnPlane(h.rec, defs[Mathf.Clamp(h.planeIdx, 0, defs.Length - 1)], h.isLocal);
                h.dmg = h.plane.GetComponent<Damageable>();
                h.guns = h.plane.GetComponent<PlaneGuns>();
                h.bay = h.plane.GetComponent<BombBay>();
            }
            h.dmg.Killed += (d, by) => { h.diedAt = Time.time; h.oob = -1f; h.inBattle = false; };
        }

        void SpawnBot(PilotRecord r) {
            botDownAt.Remove(r);
            var defs = PlaneCatalog.I.ForTeam(r.team);
            SpawnPlane(r, defs[Random.Range(0, defs.Length)], false).GetComponent<Damageable>().Killed += (d, by) => botDownAt[r] = Time.time;
        }

        /// <summary>
        /// A plane in the air behind its own trench, heading for the enemy. Each pilot has its own
        /// slot along the line, its place among its side's pilots (the sides' slots interleave), so
        /// planes never start on top of one another or nose to nose.
        /// </summary>
        GameObject SpawnPlane(PilotRecord rec, PlaneDef def, bool input) {
            float dir = rec.team == Team.Allies ? 1f : -1f;
            int slot = records.Where(r => r.team == rec.team).ToList().IndexOf(rec);
            float x = (slot - 3.5f + (dir < 0f ? 0.5f : 0f)) * 60f;
            var pos = new Vector3(x, 0f, BattleCatalog.I.TrenchZ(rec.team) - dir * 80f);
            pos.y = BattleCatalog.TerrainHeight(pos.x, pos.z) + Random.Range(150f, 200f);
            return PlaneFactory.Build(def, rec, pos, Quaternion.LookRotation(Vector3.forward * dir), input);
        }

        void Update() {
            // A client's match is the server's, told twice a second.
            if (NetSession.IsClientMode) return;
            if (State == MatchState.Ended && NextBattleIn >= 0f) {
                NextBattleIn -= Time.deltaTime;
                if (NextBattleIn <= 0f) StartRound();
            }
            if (State != MatchState.Playing) return;
            TimeLeft -= Time.deltaTime;
            foreach (var r in records.ToList()) {
                if (!botDownAt.TryGetValue(r, out float down)) continue;
                // A human waiting to fly takes the downed bot's seat; the bot is not respawned.
                var waiting = humans.Find(h => h.wantsIn && h.team == r.team);
                if (waiting != null) { botDownAt.Remove(r); records.Remove(r); EnterBattle(waiting); }
                else if (Time.time >= down + respawnDelay) SpawnBot(r);
            }
            foreach (var h in humans) {
                if (h.spectate) continue;
                if (h.diedAt >= 0f) {
                    if (Time.time >= h.diedAt + respawnDelay) Deploy(h);
                    continue;
                }
                if (h.plane == null || h.dmg.Dead) continue;
                // A remote pilot flies on its own machine: this copy eases toward the state it last sent,
                // and is lost when that state stops coming (the plane went down there); the respawn
                // counts from then.
                if (!h.isLocal) {
                    if (h.noStateSince < 0f) h.noStateSince = Time.time;
                    else if (Time.time >= h.noStateSince + StateLostAfter) {
                        float lostAt = h.noStateSince;
                        h.dmg.Die();
                        h.diedAt = lostAt;
                        continue;
                    }
                    if (h.haveState) {
                        float k = 1f - Mathf.Exp(-10f * Time.deltaTime);
                        h.plane.transform.SetPositionAndRotation(Vector3.Lerp(h.plane.transform.position, h.tgtPos, k),
                            Quaternion.Slerp(h.plane.transform.rotation, h.tgtRot, k));
                    }
                }
                // Out of the battle area a human has a few seconds to turn back.
                var p = h.plane.transform.position;
                if (Mathf.Abs(p.x) <= boundsX && Mathf.Abs(p.z) <= boundsZ) h.oob = -1f;
                else if (h.oob < 0f) h.oob = Time.time;
                else if (Time.time >= h.oob + outOfBoundsSeconds) h.dmg.Die();
            }
            int allies = TeamScore(Team.Allies), central = TeamScore(Team.Central);
            if (allies >= scoreLimit || central >= scoreLimit || TimeLeft <= 0f)
                EndRound(allies > central ? Team.Allies : central > allies ? Team.Central : Team.None);
        }

        /// <summary>The round is over: the winner is named and nothing scores any more.</summary>
        void EndRound(Team winner) {
            Winner = winner;
            TimeLeft = Mathf.Max(0f, TimeLeft);
            State = MatchState.Ended;
            foreach (var h in humans) h.oob = -1f;
            NextBattleIn = NetSession.I != null && NetSession.I.Mode == NetMode.Host ? NextBattleDelay : -1f;
            ApplyCameras();
            Debug.Log("Round over: " + (winner == Team.None ? "a draw" : TeamInfo.Name(winner) + " win"));
        }

        /// <summary>Spectating takes the local player's plane or gun out of the battle; back in, a fresh one.</summary>
        public void SetLocalSpectate(bool on) {
            if (Local == null || Local.spectate == on) return;
            Local.spectate = on;
            if (on) Withdraw(Local);
            else Deploy(Local);
            ApplyCameras();
        }

        /// <summary>A client leaves the fight locally at once, to watch.</summary>
        public void ClientLeaveBattle() {
            Local.spectate = true;
            Withdraw(Local);
            ApplyCameras();
        }

        /// <summary>Removes a human's plane or gun without counting a death.</summary>
        void Withdraw(Human h) {
            if (h.plane != null) Destroy(h.plane);
            if (h.gun != null) Destroy(h.gun);
            h.plane = h.gun = null;
            h.diedAt = h.oob = -1f;
            h.inBattle = false;
        }

        /// <summary>
        /// Clears the battle (and leaves a network session) and returns to the title. The session
        /// stops a frame later, so the menu first sees the networked game end and closes its pages.
        /// </summary>
        public void BackToMenu() {
            if (NetSession.I != null && NetSession.I.Mode != NetMode.Standalone) StartCoroutine(StopSessionNextFrame());
            Army.Stop();
            ClearPlanes();
            humans.Clear();
            records.Clear();
            botDownAt.Clear();
            Local = null;
            State = MatchState.Lobby;
            ApplyCameras();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        IEnumerator StopSessionNextFrame() {
            yield return null;
            NetSession.I.Stop();
        }

        /// <summary>Removes the planes and the bombs, shells, grenades and bullets still in the air.</summary>
        static void ClearPlanes() {
            foreach (var d in new List<Damageable>(Damageable.All))
                if (d != null && d.kind == TargetKind.Plane) Destroy(d.gameObject);
            foreach (var b in FindObjectsOfType<MonoBehaviour>())
                if (b is Bomb || b is Grenade || b is Projectile) { b.gameObject.SetActive(false); Destroy(b.gameObject); }
        }

        // ---------------------------------------------------------------- network

        /// <summary>Seconds from a networked round's end to the next one.</summary>
        const float NextBattleDelay = 10f;
        /// <summary>Seconds without a remote pilot's state before the server counts its plane lost.</summary>
        const float StateLostAfter = 1.5f;
        int nextHumanId;
        /// <summary>A client's own plane or gun: the server's netId it was built for (0 = none).</summary>
        ushort clientUnitId;

        public float RespawnLeft(Human h) => h != null && h.diedAt >= 0f ? Mathf.Max(0f, h.diedAt + respawnDelay - Time.time) : 0f;
        public float OutOfBoundsLeftFor(Human h) => h != null && h.oob >= 0f ? Mathf.Max(0f, h.oob + outOfBoundsSeconds - Time.time) : -1f;

        /// <summary>The server's lobby with the host as the local player; a dedicated server (no name) has none and starts at once.</summary>
        public void OpenLobby(string hostName) {
            humans.Clear();
            records.Clear();
            nextHumanId = 0;
            Local = hostName == null ? null : new Human { name = hostName, isLocal = true, isHost = true };
            if (Local != null) humans.Add(Local);
            State = MatchState.Lobby;
            if (Local == null) StartRound();
        }

        /// <summary>A client joined: it waits in the lobby, or watches a running round until it enters.</summary>
        public Human AddHuman(string name) {
            var h = new Human { id = ++nextHumanId, name = name };
            if (State != MatchState.Lobby) h.rec = NewRecord(name, h.team, true);
            humans.Add(h);
            return h;
        }

        /// <summary>A human left the game; a seat it held in the round goes back to a bot.</summary>
        public void RemoveHuman(Human h) {
            bool seated = State == MatchState.Playing && (h.inBattle || h.diedAt >= 0f);
            Withdraw(h);
            humans.Remove(h);
            records.Remove(h.rec);
            if (!seated) return;
            var names = h.team == Team.Allies ? AlliedNames : CentralNames;
            SpawnBot(NewRecord(names.FirstOrDefault(n => records.All(r => r.name != n)) ?? names[0], h.team, false));
        }

        /// <summary>Bots and humans holding a seat on a side: flying, manning a gun, or waiting to respawn.</summary>
        int Seated(Team t) => records.Count(r => r.team == t && !r.isHuman) + humans.Count(h => h.team == t && (h.inBattle || h.diedAt >= 0f));

        /// <summary>
        /// A human's side, plane, role and spectating; one in the battle is sent in again with the change
        /// (or out, to watch). False when nothing changed.
        /// </summary>
        public bool SetChoice(Human h, Team team, int planeIdx, bool spectate, PlayerRole role) {
            if (h.team == team && h.planeIdx == planeIdx && h.spectate == spectate && h.role == role) return false;
            bool wasIn = h.inBattle;
            if (wasIn) Withdraw(h);
            h.team = team; h.planeIdx = planeIdx; h.spectate = spectate; h.role = role;
            if (h.rec != null) h.rec.team = team;
            if (wasIn && !spectate) Deploy(h);
            if (h.isLocal) ApplyCameras();
            return true;
        }

        /// <summary>
        /// A human asks into the running round with its last choice; while its side is full it
        /// waits for the seat of the next bot of that side that goes down.
        /// </summary>
        public void EnterBattle(Human h) {
            if (State != MatchState.Playing || h.inBattle || h.diedAt >= 0f) return;
            h.wantsIn = Seated(h.team) >= teamSize;
            if (h.wantsIn) return;
            h.spectate = false;
            Deploy(h);
            if (h.isLocal) ApplyCameras();
        }

        /// <summary>A client was welcomed by a server: the local player, in its lobby until told otherwise.</summary>
        public void ClientJoined(int id, string name) {
            humans.Clear();
            records.Clear();
            Local = new Human { id = id, name = name, isLocal = true };
            humans.Add(Local);
            clientUnitId = 0;
            State = MatchState.Lobby;
        }

        /// <summary>A client takes the match as the server tells it; rows are the records (id, name, team, human, score, kills, deaths).</summary>
        public void ClientApply(MatchState state, float timeLeft, float nextBattle, Team winner, int alliesScore, int centralScore,
                                float respawnLeft, float oobLeft, int recId, List<object[]> rows) {
            State = state;
            TimeLeft = timeLeft;
            NextBattleIn = nextBattle;
            Winner = winner;
            BattleStats.TeamScore[(int)Team.Allies] = alliesScore;
            BattleStats.TeamScore[(int)Team.Central] = centralScore;
            Local.diedAt = respawnLeft > 0f ? Time.time - respawnDelay + respawnLeft : -1f;
            Local.oob = oobLeft >= 0f ? Time.time - outOfBoundsSeconds + oobLeft : -1f;
            // The same record objects stay, so what holds one by reference still holds it.
            var old = records.ToDictionary(r => r.id);
            records.Clear();
            foreach (var row in rows) {
                if (!old.TryGetValue((int)row[0], out var r)) r = new PilotRecord { id = (int)row[0] };
                r.name = (string)row[1]; r.team = (Team)(byte)row[2]; r.isHuman = (bool)row[3];
                r.score = (int)row[4]; r.kills = (int)row[5]; r.deaths = (int)row[6];
                records.Add(r);
            }
            Local.rec = records.Find(r => r.id == recId);
            // Out of the lobby, a player the server has not deployed and is not respawning watches.
            if (State != MatchState.Lobby) Local.spectate = !Local.inBattle && Local.diedAt < 0f;
            ApplyCameras();
        }

        /// <summary>
        /// A client's own plane or gun from the server's snapshot row of it (null when the server has none):
        /// built where the server's is and flown here, gone when the server's is.
        /// </summary>
        public void ClientOwnUnit(object[] row) {
            ushort id = row != null ? (ushort)row[0] : (ushort)0;
            if (id != clientUnitId) {
                Withdraw(Local);
                clientUnitId = 0;
                if (row != null && Local.rec != null) {
                    var team = (Team)(byte)row[2];
                    if ((TargetKind)(byte)row[1] == TargetKind.Gun) {
                        Local.gun = Army.SpawnPlayerGun(team, Local.rec, PlayerGun.Mode.Client);
                        Local.gun.transform.position = (Vector3)row[4];
                        Local.dmg = Local.gun.GetComponent<Damageable>();
                    } else {
                        Local.plane = PlaneFactory.Build(PlaneCatalog.I.ForTeam(team)[(byte)row[3]], Local.rec, (Vector3)row[4], (Quaternion)row[5], true);
                        Local.dmg = Local.plane.GetComponent<Damageable>();
                        Local.guns = Local.plane.GetComponent<PlaneGuns>();
                        Local.bay = Local.plane.GetComponent<BombBay>();
                    }
                    Local.dmg.netId = clientUnitId = id;
                    Local.inBattle = true;
                    Local.spectate = false;
                }
                ApplyCameras();
            }
            if (clientUnitId != 0) Local.dmg.SetHealthFraction((float)row[6]);
        }

        /// <summary>
        /// The main camera's view for the local player: chase view, gun sight or spectator in a live
        /// round; once it has ended, none, with the cursor free (LateUpdate drifts the view).
        /// </summary>
        void ApplyCameras() {
            var cam = Camera.main;
            if (cam == null) return;
            bool live = Local != null && State == MatchState.Playing;
            cam.GetComponent<PlaneCam>().enabled = live && !Local.spectate && Local.role == PlayerRole.Pilot;
            cam.GetComponent<GunnerCam>().enabled = live && !Local.spectate && Local.role == PlayerRole.Gunner;
            cam.GetComponent<SpectatorCam>().enabled = live && Local.spectate;
            if (State != MatchState.Ended) return;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>While the round is over the view drifts slowly across the field, circling its middle from above.</summary>
        void LateUpdate() {
            var cam = State == MatchState.Ended ? Camera.main : null;
            if (cam == null) return;
            var t = cam.transform;
            var p = t.position + t.right * 10f * Time.deltaTime;
            p.y = Mathf.Lerp(p.y, 120f, 0.5f * Time.deltaTime);
            t.SetPositionAndRotation(p, Quaternion.Slerp(t.rotation, Quaternion.LookRotation(-p), Time.deltaTime));
        }
    }
}
