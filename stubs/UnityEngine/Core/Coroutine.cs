// Stand-in for Unity (UnityEngine): Coroutine, a running IEnumerator owned by a MonoBehaviour.
using System;
using System.Collections;

namespace UnityEngine {
    /// <summary>A routine that steps once a frame while its owner's object stays active.</summary>
    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        /// <summary>True while the last yielded instruction still holds the routine back.</summary>
        internal Func<bool> waiting = () => false;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
    }
}
