using UnityEngine;

namespace WWFlyers {
    /// <summary>A player taking part in the match.</summary>
    public class Human {
        public int id;
        public string name = "Pilot";
        public Team team = Team.Allies;
        public bool isLocal;
        public bool isHost;
        public int planeIdx;
        public bool spectate;     // chose the spectator camera at spawn
        public bool wantsIn;      // asked to fly while everything was already in the air
        public PilotRecord rec;
        /// <summary>
        /// -1 means the plane has not been shot down.
        /// </summary>
        public float diedAt = -1f;     // time when the plane was shot down
        public float oob = -1f;        // time the pilot first left the battle area (-1 = inside)
        public PlayerRole role;
        public GameObject gun;      // turret for gunners
        // The client-side view (replicated from the server)
        public bool inBattle;       // false while the respawn timer runs
        public GameObject plane;
        public Damageable dmg;
        public PlaneGuns guns;
        public BombBay bay;
        /// <summary>
        /// Replicated position and rotation are eased toward, not applied directly.
        /// </summary>
        public Vector3 tgtPos;      // interpolation targets
        public Quaternion tgtRot = Quaternion.identity;
        public bool haveState;
        /// <summary>
        /// -1 while no replicated state is missing; otherwise the time state stopped arriving.
        /// </summary>
        public float noStateSince = -1f;
    }
}
