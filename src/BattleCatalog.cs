using UnityEngine;

namespace WWFlyers {
    /// <summary>
    /// Where the Battlefield prefabs and the layout of the field live.
    /// </summary>
    public class BattleCatalog : MonoBehaviour {
        public static BattleCatalog I { get; private set; }
        /// <summary>
        /// Last one awakened wins; spawners read I, so it must exist before they run.
        /// </summary>
        void Awake() { I = this; }

        public GameObject alliesSoldier, centralSoldier;
        public GameObject alliesTank, centralTank;
        public GameObject artillery;

        public GameObject shellPrefab;

        public GameObject rifle;

        // Grounded units are rotated a fixed amount away from the model's design axis.
        public float soldierYaw = 0f;
        public float tankYaw = 90f;
        public float artilleryYaw = 90f;

        public float unitScale = 0.4f;
        public float tankScale = 0.3f;
        public float structureScale = 0.5f;

        // The trenches lie fieldHalfLength either side of the centre and run along x.
        public float fieldHalfLength = 320f;
        public float fieldHalfWidth = 360f;   // trench along x

        /// <summary>
        /// Allies hold the negative-z end; Central the positive.
        /// </summary>
        public float TrenchZ(Team t) => t == Team.Allies ? -fieldHalfLength : fieldHalfLength;

        public Vector3 TrenchPoint(Team t, float x) =>
            new Vector3(x, TerrainHeight(x, TrenchZ(t)), TrenchZ(t));

        // Sampled from the actual terrain rather than a flat-ground guess.
        public static float TerrainHeight(float x, float z) {
            var terrain = Terrain.activeTerrain;
            // Without terrain everything sits at height 0.
            if (terrain == null) return 0f;
            // SampleHeight is relative to the terrain's origin, so its world y is added back.
            return terrain.SampleHeight(new Vector3(x, 0f, z)) + terrain.transform.position.y;
        }
    }
}
