using UnityEngine;
using System.Collections;

namespace WWFlyers {
    /// <summary>
    /// Shared explosion, fire and sound effects.
    /// </summary>
    public class FxLibrary : MonoBehaviour {
        /// <summary>
        /// Set in Awake with no duplicate check, so the last instance to wake wins; every static
        /// entry point below returns early while it is null.
        /// </summary>
        public static FxLibrary I { get; private set; }

        void Awake() { I = this; }

        [Header("Visual FX prefabs")]
        public GameObject explosionSmall;
        public GameObject explosionBig;
        public GameObject muzzleFlash;
        public GameObject hitSpark;
        public GameObject fireLoop;
        public GameObject smokeTrail;
        public GameObject blood;
        public GameObject explosionNapalm;
        public GameObject explosionNuke;
        public GameObject explosionGas;
        public GameObject explosionTankShell;
        [Header("Audio clips")]
        public AudioClip bombWhistle;
        public AudioClip[] gunShots;
        public AudioClip[] explosions;
        public AudioClip[] hits;
        public AudioClip[] bombDrop;
        public AudioClip engineLoop;
        public AudioClip notify;
        public AudioClip titleMusic;
        public AudioClip[] battleMusic;

        // ----- explosion entry points -----

        /// <summary>
        /// Destroy something: broadcast the explosion to the other clients, then play
        /// the effect locally.
        /// </summary>
        public static void Explode(Vector3 pos, GameObject overrideFx, TargetKind kind) {
            // Only planes, tanks and guns count as a crash in the broadcast; soldiers and anything
            // else send false.
            bool crash = kind == TargetKind.Plane || kind == TargetKind.Tank || kind == TargetKind.Gun;
            // The broadcast goes out before the local effect, so the caller sees its own explosion
            // through Visual, not through the network echo.
            Net.NetEvents.Boom(pos, (byte)kind, crash, 0);
            Visual(pos, overrideFx, kind, true);
        }

        /// <summary>The visual reaction only.</summary>
        public static void Visual(Vector3 pos, GameObject overrideFx, TargetKind kind, bool fire) {
            if (I == null) return;
            if (kind == TargetKind.Soldier) {
                // Falls back from the override to blood to the hit spark, raised 1.5 units to body
                // height; a null final choice spawns nothing.
                Spawn(overrideFx != null ? overrideFx : (I.blood != null ? I.blood : I.hitSpark),
                      pos + Vector3.up * 1.5f, 3f, 1.6f);
                return;
            }
            if (kind == TargetKind.Plane) { I.StartCoroutine(I.PlaneCrash(pos)); return; }
            // Ground targets go up in one fireball and stay burning: the wreck.
            bool ground = kind == TargetKind.Tank || kind == TargetKind.Gun;
            // The napalm wreck path is taken only when no override is given and the napalm prefab
            // exists; otherwise ground targets drop to the plain explosion below.
            if (ground && overrideFx == null && I.explosionNapalm != null) {
                // Tanks blow up larger than guns: a scale of 4 gives a big explosion of 2.4 and
                // smoke of 3.6, against 1.5 and 2.25 for a gun.
                float s = kind == TargetKind.Tank ? 4f : 2.5f;
                Spawn(I.explosionNapalm, pos, 14f, s);
                Spawn(I.explosionBig, pos, 8f, s * 0.6f);
                Spawn(I.smokeTrail, pos, 14f, s * 0.9f);
                PlayBoom(I.explosions, pos, 1f, false);
                // A second, quieter boom 4 units higher layers the blast so it sounds fuller than
                // one clip.
                PlayBoom(I.explosions, pos + Vector3.up * 4f, 0.8f, false);
                if (fire) I.BurningWreck(pos, kind == TargetKind.Tank ? 1f : 0.5f);
                return;
            }
            Spawn(overrideFx != null ? overrideFx : (kind == TargetKind.Gun ? I.explosionSmall : I.explosionBig),
                  pos, 6f, kind == TargetKind.Tank ? 2.2f : 1.4f);
            PlayBoom(I.explosions, pos, 1f, false);
            // Only tanks and guns leave a fire here; other kinds get just the explosion and sound.
            if (fire && ground) Spawn(I.fireLoop, pos, 18f, 2.5f);
        }

        /// <summary>
        /// The burning wreck that stays where a killed vehicle blew up: a hull on the
        /// ground inside a cloud of fire and smoke, removed after a minute and a half.
        /// </summary>
        void BurningWreck(Vector3 pos, float size) {
            // A headless server builds no wreck, since it would never be seen.
            if (fireLoop == null || Application.isBatchMode) return;
            // The wreck sits on the terrain height, not at the hit point, so a tank killed mid-air
            // or on a slope still burns on the ground.
            float ground = BattleCatalog.TerrainHeight(pos.x, pos.z);
            GameObject wreck = new GameObject("BurningWreck");
            wreck.transform.position = new Vector3(pos.x, ground, pos.z);
            // The debris material is shared and created once, lazily, by whichever of this method
            // or PlaneCrash runs first.
            if (debrisMat == null) {
                debrisMat = new Material(Shader.Find("Standard"));
                debrisMat.color = new Color(0.16f, 0.13f, 0.10f);
            }
            GameObject hull = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The collider is removed so the hull cannot block or be hit by anything.
            Destroy(hull.GetComponent<Collider>());
            hull.transform.SetParent(wreck.transform, false);
            hull.transform.localPosition = Vector3.up * 0.7f * size;
            hull.transform.localScale = new Vector3(3f, 1.4f, 5.5f) * size;
            hull.transform.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            hull.GetComponent<Renderer>().sharedMaterial = debrisMat;
            // A fire on top and four around the hull.
            SpawnWreckFire(wreck.transform, wreck.transform.position + Vector3.up * 1.4f * size, 5f * size);
            for (int i = 0; i < 4; i++) {
                // Angles of 45, 135, 225 and 315 degrees put the four fires at the hull's diagonal
                // corners, 2.2 units out times the size.
                float a = (i + 0.5f) * Mathf.PI * 0.5f;
                SpawnWreckFire(wreck.transform,
                    wreck.transform.position + new Vector3(Mathf.Cos(a) * 2.2f, 0.2f, Mathf.Sin(a) * 2.2f) * size,
                    3.5f * size);
            }
            // Destroying the root also removes the hull and every fire parented to it.
            Destroy(wreck, 90f);
        }

        void SpawnWreckFire(Transform parent, Vector3 at, float scale) {
            GameObject f = Object.Instantiate(fireLoop, at, fireLoop.transform.rotation);
            // Parented with world position kept, so the fire stays where it was spawned and goes
            // away with the wreck.
            f.transform.SetParent(parent, true);
            f.transform.localScale = fireLoop.transform.localScale * scale;
            foreach (ParticleSystem ps in f.GetComponentsInChildren<ParticleSystem>(true)) {
                var main = ps.main;
                // Hierarchy scaling lets the particles follow the transform scale set above;
                // without it the fire would stay at prefab size.
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                var em = ps.emission; em.rateOverTimeMultiplier *= 1.5f;
            }
        }

        /// <summary>
        /// Runs as a coroutine so the follow-up detonations come spread over time instead of all in
        /// one frame.
        /// </summary>
        IEnumerator PlaneCrash(Vector3 pos) {
            Spawn(explosionBig, pos, 10f, 11f);
            Play(explosions, pos, 1f);
            Spawn(smokeTrail, pos, 6f, 5f);
            if (debrisMat == null) {
                debrisMat = new Material(Shader.Find("Standard"));
                debrisMat.color = new Color(0.16f, 0.13f, 0.10f);
            }
            // Fuselage and wings break off and tumble
            SpawnDebris(pos, new Vector3(Random.Range(-5f, 5f), Random.Range(4f, 9f), Random.Range(-5f, 5f)),
                        new Vector3(1.6f, 1.1f, 4.2f), true);
            for (int i = 0; i < 11; i++) {
                // The upward component is at least 0.25 before normalizing, so every chunk is
                // thrown somewhat upward at 9 to 26 units per second.
                Vector3 v = new Vector3(Random.Range(-1f, 1f), Random.Range(0.25f, 1f), Random.Range(-1f, 1f)).normalized * Random.Range(9f, 26f);
                SpawnDebris(pos + Random.insideUnitSphere * 3f, v,
                            new Vector3(Random.Range(0.4f, 1.6f), Random.Range(0.2f, 0.7f), Random.Range(0.5f, 2.2f)),
                            false, i < 4);
            }
            // Continued detonations around the crash
            for (int i = 0; i < 3; i++) {
                // The three later blasts come 0.15 to 0.4 seconds apart, alternating big, small,
                // big.
                yield return new WaitForSeconds(Random.Range(0.15f, 0.4f));
                Vector3 p = pos + new Vector3(Random.Range(-18f, 18f), Random.Range(0f, 10f), Random.Range(-18f, 18f));
                Spawn(i % 2 == 0 ? explosionBig : explosionSmall, p, 8f, Random.Range(4f, 7f));
                Play(explosions, p, 0.8f);
            }
        }

        void SpawnDebris(Vector3 pos, Vector3 vel, Vector3 size, bool big, bool burning = false) {
            GameObject piece = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The collider is removed; the Debris component moves the piece itself from vel and
            // spin.
            Destroy(piece.GetComponent<Collider>());
            piece.name = big ? "Wreck" : "Debris";
            piece.transform.position = pos;
            piece.transform.localScale = size;
            piece.transform.rotation = Random.rotation;
            piece.GetComponent<Renderer>().sharedMaterial = debrisMat;
            Debris d = piece.AddComponent<Debris>();
            d.vel = vel; d.big = big;
            // The large fuselage turns at most 90 degrees per second, small pieces up to 360.
            d.spin = Random.insideUnitSphere * (big ? 90f : 360f);
            // Every piece keeps smoking as it falls; the fuselage and burning pieces also carry a fire
            if (smokeTrail != null) {
                GameObject s = Object.Instantiate(smokeTrail, piece.transform);
                s.transform.localPosition = Vector3.zero;
                s.transform.localScale = Vector3.one * (big ? 2.2f : 1f);
            }
            if (fireLoop != null && (big || burning)) {
                GameObject f = Object.Instantiate(fireLoop, piece.transform);
                f.transform.localPosition = Vector3.zero;
                f.transform.localScale = Vector3.one * (big ? 3.5f : 1.3f);
                ScaleParticles(f);
            }
        }

        static void ScaleParticles(GameObject go) {
            foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>()) {
                var main = ps.main;
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
        }

        /// <summary>Effects for a falling wreck chunk striking the ground.</summary>
        public static void DebrisImpact(Vector3 pos, bool big) {
            if (I == null) return;
            Spawn(big ? I.explosionBig : I.explosionSmall, pos, 8f, big ? 5f : 1.6f);
            Play(I.explosions, pos, big ? 1f : 0.45f);
            if (big) {
                // The hull left burning on the ground afterwards
                Spawn(I.fireLoop, pos, 14f, 3.5f);
                Spawn(I.smokeTrail, pos, 12f, 3f);
            }
        }

        /// <summary>
        /// Static, so one material serves every wreck and debris piece for the life of the app and
        /// is never destroyed.
        /// </summary>
        static Material debrisMat;

        public static GameObject Spawn(GameObject prefab, Vector3 pos, float life, float scale = 1f) {
            if (prefab == null) return null;
            GameObject go = Object.Instantiate(prefab, pos, Quaternion.identity);
            // Particles and light ranges are rescaled only when the scale differs from 1, leaving
            // the prefab untouched otherwise.
            if (scale != 1f) {
                go.transform.localScale = Vector3.one * scale;
                foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>()) {
                    var main = ps.main;
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
                foreach (Light l in go.GetComponentsInChildren<Light>()) l.range *= scale;
            }
            // Every spawned effect is destroyed after its lifetime in seconds whatever it
            // contains.
            Object.Destroy(go, life);
            return go;
        }

        /// <summary>Blood effect when a soldier is hit.</summary>
        public static void Splat(Vector3 pos) {
            if (I == null) return;
            Spawn(I.blood != null ? I.blood : I.hitSpark, pos + Vector3.up * 0.8f, 3f, 1.6f);
        }

        /// <summary>The launch blast at the muzzle: flash, smoke and the whumph of the gun.</summary>
        public static void MuzzleBlast(Vector3 pos, Vector3 dir, float scale) {
            if (I == null) return;
            // The blast sits 1.5 units ahead of the muzzle; a zero direction normalizes to zero
            // and places it at the muzzle itself.
            Vector3 at = pos + dir.normalized * 1.5f;
            Spawn(I.explosionSmall, at, 4f, 2.2f * scale);
            Spawn(I.muzzleFlash, at, 2f, 5f * scale);
            Spawn(I.smokeTrail, at, 5f, 1.6f * scale);
            PlayBoom(I.explosions, at, 0.8f, true);
        }

        /// <summary>What a shell does when it lands: a fireball and a crater in the ground.</summary>
        public static void ShellImpact(Vector3 pos, float scale) {
            if (I == null) return;
            Spawn(I.explosionNuke != null ? I.explosionNuke : I.explosionBig, pos, 10f, scale);
            Crater.Make(pos, scale * 4.2f);
            PlayBoom(I.explosions, pos, 1f, true);
        }

        /// <summary>A falling bomb's whistle, added as a new audio source on the bomb.</summary>
        public static void AttachBombWhistle(GameObject bomb) {
            if (I == null || I.bombWhistle == null || bomb == null) return;
            AudioSource src = bomb.AddComponent<AudioSource>();
            src.clip = I.bombWhistle;
            src.spatialBlend = 1f;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 30f; src.maxDistance = 1000f;
            src.volume = 1f; src.pitch = 0.8f;
            // Doppler is turned off so a fast-falling bomb does not bend the whistle's pitch.
            src.dopplerLevel = 0f;   // constant pitch
            src.Play();
        }

        /// <summary>What a tank shell does when it lands: a fireball and a crater in the ground.</summary>
        public static void TankShellImpact(Vector3 pos, float scale) {
            if (I == null) return;
            Spawn(I.explosionTankShell != null ? I.explosionTankShell : I.explosionBig, pos, 10f, scale);
            Crater.Make(pos, scale * 2.4f);
            PlayBoom(I.explosions, pos, 1f, true);
        }

        /// <summary>What an aircraft bomb does when it lands: a fireball and a crater in the ground.</summary>
        public static void BombImpact(Vector3 pos, float scale) {
            if (I == null) return;
            Spawn(I.explosionGas != null ? I.explosionGas : I.explosionBig, pos, 10f, scale);
            Crater.Make(pos, scale * 3f);
            PlayBoom(I.explosions, pos, 1f, false);
        }

        /// <summary>The smoke that trails a shell along its flight.</summary>
        public static void AttachShellSmoke(Transform shell) {
            if (I == null || I.smokeTrail == null) return;
            GameObject s = Object.Instantiate(I.smokeTrail, shell);
            s.transform.localPosition = Vector3.zero;
            s.transform.localScale = Vector3.one * 0.5f;
            foreach (ParticleSystem ps in s.GetComponentsInChildren<ParticleSystem>()) {
                var main = ps.main; main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            }
        }

        /// <summary>
        /// A battlefield explosion, heard like any other: quieter the further away it is.
        /// Shell blasts are halved while spectating.
        /// </summary>
        public static void PlayBoom(AudioClip[] set, Vector3 pos, float vol, bool shell) {
            if (set == null || set.Length == 0) return;
            // Distance from the local camera, with a squared falloff and a quiet floor
            Camera cam = Camera.main;
            float dist = cam != null ? Vector3.Distance(cam.transform.position, pos) : 0f;
            // Full volume within 50 units, then squared falloff to silence at 1150 units; at 600
            // units f is (1 - 0.5)² = 0.25.
            float f = Mathf.Pow(Mathf.Clamp01(1f - (dist - 50f) / 1100f), 2f);
            // The 0.04 floor keeps far blasts faintly audible, applied before vol scales it.
            f = Mathf.Max(f, 0.04f) * vol;
            // A spectator hears shell blasts at half volume.
            if (shell && MatchManager.I != null && MatchManager.I.IsSpectating) f *= 0.5f;
            GameObject go = new GameObject("Boom");
            go.transform.position = pos;
            AudioSource src = go.AddComponent<AudioSource>();
            AudioClip clip = set[Random.Range(0, set.Length)];
            src.clip = clip;
            // Played in 2D so only the distance curve above sets loudness, not Unity's spatial
            // rolloff or panning.
            src.spatialBlend = 0f;   // heard 2D, at the falloff volume above
            src.volume = Mathf.Clamp01(f);
            src.Play();
            // The temporary object outlives its clip by 0.2 seconds, so the sound is not cut off
            // at the end.
            Object.Destroy(go, clip.length + 0.2f);
        }

        public static void Play(AudioClip[] set, Vector3 pos, float vol) {
            if (set == null || set.Length == 0) return;
            // Unlike PlayBoom this uses Unity's 3D rolloff and ignores the spectator halving.
            AudioSource.PlayClipAtPoint(set[Random.Range(0, set.Length)], pos, vol);
        }
    }
}
