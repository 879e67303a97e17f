// Stand-in for Unity (UnityEngine): MonoBehaviour, the base of game scripts, with coroutines.
using System;
using System.Collections;
using UnityStandIn;

namespace UnityEngine {
    /// <summary>A script: the engine finds its messages (Awake, Update, ...) by name and calls them.</summary>
    public class MonoBehaviour : Behaviour {
        internal bool awake, started;
        internal Action[] handlers;

        /// <summary>Runs the routine at once up to its first yield, then once a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine);
    }
}
