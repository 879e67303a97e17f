// Stand-in for Unity (UnityEngine): AnimatorStateInfo, the state an Animator layer is in.
namespace UnityEngine {
    /// <summary>The state an Animator layer is in.</summary>
    public struct AnimatorStateInfo {
        readonly string name;
        internal AnimatorStateInfo(string name) { this.name = name; }
        public bool IsName(string stateName) => name == stateName;
    }
}
