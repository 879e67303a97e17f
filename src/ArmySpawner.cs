/*
 * Keeps both armies of ground units on the battlefield. Begin clears every non-plane unit, resets
 * the battle tallies and lays down an opening force per side. After that, Update tops up soldiers
 * and tanks on two separate timers while a side is below its cap. Every unit is built by
 * UnitFactory.Make and then passed through Setup, which attaches the Damageable and Owner that the
 * bots, the kill tallies and the network use. Positions are taken from the side's trench line in
 * BattleCatalog and snapped to the terrain height.
 */
using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>
    /// The armies for the Battlefield model. Soldiers trickle onto the field a few at a
    /// time, tanks come in slower, and the artillery battery is dug in once.
    /// </summary>
    public class ArmySpawner : MonoBehaviour {
        /// <summary>
        /// Caps are per side and count only living units, so a wreck or body waiting to be removed
        /// does not hold a slot.
        /// </summary>
        public int maxSoldiers = 50;
        public int maxTanks = 3;
        public int artilleryPerSide = 3;

        /// <summary>
        /// Seconds between top-up rounds. Each round adds at most one soldier per side, so at 1.6 a
        /// side gains up to about 37 men a minute until it reaches maxSoldiers.
        /// </summary>
        public float soldierEvery = 1.6f;
        public float tankEvery = 35f;

        /// <summary>
        /// Begin does not reset these. In the first battle they are zero, so the first Update after
        /// Begin passes both checks and adds a soldier and a tank per side on top of the opening
        /// force.
        /// </summary>
        float nextSoldier, nextTank;

        public bool autoStart = false;
        bool running;

        void Start() {
            if (autoStart) Begin();
        }

        /// <summary>Stops spawning and removes every ground unit.</summary>
        public void Stop() {
            // Planes are excluded here and in Begin, so aircraft survive a reset of the ground
            // war.
            running = false;
            foreach (var d in new System.Collections.Generic.List<Damageable>(Damageable.All)) {
                if (d != null && d.kind != TargetKind.Plane) Destroy(d.gameObject);
            }
        }

        public void Begin() {
            // Starting a fresh battle never inherits the previous one's wrecks or survivors.
            foreach (var d in new System.Collections.Generic.List<Damageable>(Damageable.All)) {
                if (d != null && d.kind != TargetKind.Plane) Destroy(d.gameObject);
            }

            running = true;
            BattleStats.Reset();

            // Each side opens with 25 soldiers, one tank and artilleryPerSide guns, and
            // SpawnArtillery gives each gun one crewman.
            foreach (Team t in new[] { Team.Allies, Team.Central }) {
                for (int i = 0; i < 25; i++) SpawnSoldier(t);
                SpawnTank(t);
                for (int i = 0; i < artilleryPerSide; i++) SpawnArtillery(t, i);
            }
        }

        void Update() {
            if (!running) return;
            if (Time.time >= nextSoldier) {
                nextSoldier = Time.time + soldierEvery;
                foreach (var t in new[] { Team.Allies, Team.Central }) {
                    if (Alive(t, TargetKind.Soldier) < maxSoldiers) SpawnSoldier(t);
                }
            }
            if (Time.time >= nextTank) {
                nextTank = Time.time + tankEvery;
                foreach (var t in new[] { Team.Allies, Team.Central }) {
                    if (Alive(t, TargetKind.Tank) < maxTanks) SpawnTank(t);
                }
            }
        }

        /// <summary>
        /// Scans all of Damageable.All and counts units that are alive and match both the team and
        /// the kind.
        /// </summary>
        static int Alive(Team t, TargetKind k) {
            int n = 0;
            foreach (var d in Damageable.All) if (!d.Dead && d.team == t && d.kind == k) n++;
            return n;
        }

        /// <summary>
        /// The Allied trench lies at negative z and the Central one at positive z, so Allies look
        /// toward +z and Central toward -z, and every unit starts out facing the enemy.
        /// </summary>
        static Quaternion Facing(Team t) => Quaternion.LookRotation(t == Team.Allies ? Vector3.forward : Vector3.back);

        void SpawnSoldier(Team t) {
            var cat = BattleCatalog.I;
            // Spawn along the side's own trench.
            float x = Random.Range(-cat.fieldHalfWidth, cat.fieldHalfWidth);
            // The sign makes positive offsets point toward the enemy. With the default half length
            // of 320, an Allied soldier lands between z -324 and -312, and a Central one between
            // 312 and 324.
            float z = cat.TrenchZ(t) + (t == Team.Allies ? 1 : -1) * Random.Range(-4f, 8f);
            var p = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);

            var go = UnitFactory.Make(t == Team.Allies ? cat.alliesSoldier : cat.centralSoldier,
                (t == Team.Allies ? "British" : "German") + " Soldier", cat.unitScale, cat.soldierYaw, p, Facing(t), t);
            go.AddComponent<SoldierAnim>().rifle = cat.rifle;
            // Soldiers get 14 health, are worth 10 points and leave no wreck. Setup returns the
            // object so the bot can be added in the same expression.
            Setup(go, t, TargetKind.Soldier, 14, 10, 0).AddComponent<SoldierBot>().team = t;
        }

        void SpawnTank(Team t) {
            var cat = BattleCatalog.I;
            // Well behind its own trench.
            float x = Random.Range(-cat.fieldHalfWidth * 0.7f, cat.fieldHalfWidth * 0.7f);
            float z = cat.TrenchZ(t) + (t == Team.Allies ? -1 : 1) * 25f;
            var p = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);

            var go = UnitFactory.Make(t == Team.Allies ? cat.alliesTank : cat.centralTank,
                (t == Team.Allies ? "British" : "German") + " Tank", cat.tankScale, cat.tankYaw, p, Facing(t), t);
            // Tanks have 320 health, are worth 150 points and leave their wreck for 25 seconds.
            // They sit 25 behind their own trench, within the middle 70 percent of the width.
            Setup(go, t, TargetKind.Tank, 320, 150, 25).AddComponent<TankBot>().team = t;
        }

        /// <summary>
        /// A human's artillery piece, placed where it is furthest from the other guns.
        /// </summary>
        public GameObject SpawnPlayerGun(Team t, PilotRecord rec, PlayerGun.Mode mode) {
            var cat = BattleCatalog.I;

            // Wherever on the front is furthest from any other gun of either side.
            float z = cat.TrenchZ(t) + (t == Team.Allies ? -1 : 1) * 90f;
            // Twelve random x positions are tried. Each is scored by its distance to the nearest
            // living gun of either side, counted as |dx| plus a fifth of |dz|, and the highest
            // score wins. A candidate at x 100 with one gun at x 0 on the same line scores 100. A
            // gun across the field, 820 further in z, adds 164, so it counts for much less. With
            // no living guns every candidate scores float.MaxValue, and the first one is kept
            // because later ties do not replace it.
            float x = 0f, best = -1f;
            for (int i = 0; i < 12; i++) {
                float cx = Random.Range(-260f, 260f);
                float d = float.MaxValue;
                foreach (var g in Damageable.All) {
                    if (g != null && !g.Dead && g.kind == TargetKind.Gun) {
                        d = Mathf.Min(d, Mathf.Abs(g.transform.position.x - cx) + Mathf.Abs(g.transform.position.z - z) * 0.2f);
                    }
                }
                if (d > best) { best = d; x = cx; }
            }
            var p = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);

            var go = UnitFactory.Make(cat.artillery, rec.name + "'s Cannon", cat.tankScale * 1.4f, cat.artilleryYaw, p, Facing(t), t);
            // The gun has the same health and points as a bot gun but gets no crew and no
            // ArtilleryBot. The following lines fill the Owner that Setup added with the pilot
            // record and replace its object-derived name.
            Setup(go, t, TargetKind.Gun, 90f, 120);

            var owner = go.GetComponent<Owner>();
            owner.rec = rec; owner.isHuman = true; owner.playerName = rec.name;
            go.GetComponent<Damageable>().displayName = rec.name;

            go.AddComponent<PlayerGun>().Init(mode);
            return go;
        }

        void SpawnArtillery(Team t, int i) {
            var cat = BattleCatalog.I;

            // Spaces the guns 140 apart, centred on x 0. With three per side they stand at -140, 0
            // and 140.
            float x = (i - (artilleryPerSide - 1) * 0.5f) * 140f;
            float z = cat.TrenchZ(t) + (t == Team.Allies ? -1 : 1) * 90f;
            var p = new Vector3(x, BattleCatalog.TerrainHeight(x, z), z);

            var gun = UnitFactory.Make(cat.artillery, "Artillery", cat.tankScale * 1.4f, cat.artilleryYaw, p, Facing(t), t);
            Setup(gun, t, TargetKind.Gun, 90f, 120).AddComponent<ArtilleryBot>().team = t;

            SpawnCrew(t, gun);
        }

        /// <summary>
        /// A man at the gun. He is a target in his own right, so knocking out the crew is
        /// part of winning the exchange.
        /// </summary>
        void SpawnCrew(Team t, GameObject gun) {
            var cat = BattleCatalog.I;

            var box = gun.GetComponent<BoxCollider>();
            // Half the collider's x size is taken as the gun's reach to its side, with a fallback
            // of 5 when there is no BoxCollider. The crewman stands 2.5 beyond that to the gun's
            // right and 1.5 behind it, then is dropped onto the terrain.
            float reach = box != null ? box.size.x * 0.5f : 5f;
            var p = gun.transform.position + gun.transform.right * (reach + 2.5f) - gun.transform.forward * 1.5f;
            p.y = BattleCatalog.TerrainHeight(p.x, p.z);

            var go = UnitFactory.Make(t == Team.Allies ? cat.alliesSoldier : cat.centralSoldier,
                (t == Team.Allies ? "British" : "German") + " Gunner", cat.unitScale, cat.soldierYaw, p, Facing(t), t);
            go.AddComponent<SoldierAnim>().rifle = cat.rifle;
            // A gunner counts as a soldier for targeting, tallies and score. No SoldierBot is
            // added, though, so he has none of the GroundUnit advancing or firing.
            Setup(go, t, TargetKind.Soldier, 14, 10, 0);
        }

        /// <summary>
        /// Adds and fills the Damageable and registers it with NetEntities. Tanks and guns also get
        /// damage smoke. It then adds an Owner carrying the team and the object's current name,
        /// which SpawnPlayerGun overwrites afterwards.
        /// </summary>
        static GameObject Setup(GameObject go, Team t, TargetKind kind, float hp, int score, float wreckSeconds = 0) {
            var d = go.AddComponent<Damageable>();
            NetEntities.Assign(d);
            d.team = t;
            d.kind = kind;
            d.maxHealth = hp;
            d.scoreValue = score;
            d.destroyDelay = wreckSeconds;

            // Tanks and guns smoke, men don't.
            if (kind == TargetKind.Tank || kind == TargetKind.Gun) DamageSmoke.AddTo(go, kind);

            var o = go.AddComponent<Owner>();
            o.team = t;
            o.playerName = go.name;
            return go;
        }
    }
}
