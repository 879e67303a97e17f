using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using WWFlyers.Net;

namespace WWFlyers
{
    /// <summary>
    /// Builds what the main scene holds, before anything else runs: the camera with its three views
    /// (saved switched off; MatchManager turns on the one the local player needs), the UI event
    /// system, the catalogues with blank placeholder art and silent sounds, the match, the network
    /// session and the menus.
    /// </summary>
    public static class GameStart
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Boot()
        {
            // Built inactive so the switched-off views never hear OnEnable (the chase view would lock the cursor).
            GameObject cam = new GameObject("Main Camera");
            cam.SetActive(false);
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            cam.AddComponent<SpectatorCam>().enabled = false;
            cam.AddComponent<GunnerCam>().enabled = false;
            cam.AddComponent<PlaneCam>().enabled = false;
            cam.SetActive(true);

            new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));

            // Prefabs wait under an inactive holder; Instantiate copies of them come out active.
            Transform prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);

            FxLibrary fx = new GameObject("FxLibrary").AddComponent<FxLibrary>();
            fx.explosionSmall = Fx(prefabs, "Explosion Small"); fx.explosionBig = Fx(prefabs, "Explosion Big");
            fx.muzzleFlash = Fx(prefabs, "Muzzle Flash"); fx.hitSpark = Fx(prefabs, "Hit Spark"); fx.blood = Fx(prefabs, "Blood");
            fx.fireLoop = Fx(prefabs, "Fire Loop"); fx.smokeTrail = Fx(prefabs, "Smoke Trail");
            fx.explosionNapalm = Fx(prefabs, "Explosion Napalm"); fx.explosionNuke = Fx(prefabs, "Explosion Nuke");
            fx.explosionGas = Fx(prefabs, "Explosion Gas"); fx.explosionTankShell = Fx(prefabs, "Explosion Tank Shell");
            fx.bombWhistle = Silent("Bomb Whistle", 4f);
            fx.gunShots = new[] { Silent("Gun Shot", 0.15f) };
            fx.explosions = new[] { Silent("Explosion", 2.5f) };
            fx.hits = new[] { Silent("Hit", 0.2f) };
            fx.bombDrop = new[] { Silent("Bomb Drop", 0.6f) };
            fx.engineLoop = Silent("Engine Loop", 2f);
            fx.notify = Silent("Notify", 0.3f);
            fx.titleMusic = Silent("Title Music", 90f);
            fx.battleMusic = new[] { Silent("Battle Music", 120f) };

            // The field is flat at height 0 (no terrain); bombs, shells and bullets stop on this.
            BoxCollider ground = new GameObject("Ground").AddComponent<BoxCollider>();
            ground.size = new Vector3(4000f, 10f, 4000f);
            ground.center = new Vector3(0f, -5f, 0f);

            // Sizes before BattleCatalog's unit scales (0.4 for men, 0.3 for tanks, 0.42 for guns); the kit's
            // tank and gun run along x.
            BattleCatalog cat = new GameObject("BattleCatalog").AddComponent<BattleCatalog>();
            cat.alliesSoldier = Art(prefabs, "British Soldier", PrimitiveType.Capsule, new Vector3(1.2f, 2.25f, 1.2f));
            cat.centralSoldier = Art(prefabs, "German Soldier", PrimitiveType.Capsule, new Vector3(1.2f, 2.25f, 1.2f));
            cat.alliesTank = Art(prefabs, "British Tank", PrimitiveType.Cube, new Vector3(27f, 8f, 13f));
            cat.centralTank = Art(prefabs, "German Tank", PrimitiveType.Cube, new Vector3(27f, 8f, 13f));
            // A carriage and a barrel on a "Cannon Arm" pivot, which BarrelTilt raises.
            cat.artillery = Art(prefabs, "Artillery", PrimitiveType.Cube, new Vector3(6f, 3f, 4.5f));
            Transform arm = new GameObject("Cannon Arm").transform;
            arm.SetParent(cat.artillery.transform, false);
            arm.localPosition = new Vector3(0f, 1.7f, 0f);
            Part(arm, PrimitiveType.Cylinder, "Barrel", new Vector3(4f, 0f, 0f), new Vector3(0.8f, 4f, 0.8f)).transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            cat.shellPrefab = Part(prefabs, PrimitiveType.Sphere, "Shell", Vector3.zero, Vector3.one * 0.3f);
            cat.rifle = Part(prefabs, PrimitiveType.Cube, "Rifle", Vector3.zero, new Vector3(0.08f, 0.15f, 1.25f));

            new GameObject("PlaneCatalog").AddComponent<PlaneCatalog>();
            new GameObject("ArmySpawner").AddComponent<ArmySpawner>();
            new GameObject("MatchManager").AddComponent<MatchManager>();
            new GameObject("NetSession").AddComponent<NetSession>();
            new GameObject("GameUI").AddComponent<GameUI>();
        }

        /// <summary>An effect prefab: an empty object with a ParticleSystem.</summary>
        static GameObject Fx(Transform parent, string name)
        {
            GameObject go = new GameObject(name, typeof(ParticleSystem));
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A unit prefab: an empty root (UnitFactory sets its scale) holding one primitive body of the given size.</summary>
        static GameObject Art(Transform parent, string name, PrimitiveType type, Vector3 size)
        {
            GameObject root = new GameObject(name);
            root.transform.SetParent(parent, false);
            Part(root.transform, type, "Body", Vector3.zero, size);
            return root;
        }

        static GameObject Part(Transform parent, PrimitiveType type, string name, Vector3 pos, Vector3 size)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = size;
            return go;
        }

        static AudioClip Silent(string name, float seconds) => AudioClip.Create(name, Mathf.CeilToInt(seconds * 8000), 1, 8000, false);
    }
}
