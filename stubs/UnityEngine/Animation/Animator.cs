// Stand-in for Unity (UnityEngine): Animator, an animation state machine's parameters (data only; nothing moves).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>Holds the parameters and state the scripts set; no animation is played.</summary>
    public sealed class Animator : Behaviour {
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public AnimatorCullingMode cullingMode;
        [NonSerialized] readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        [NonSerialized] readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        string state = "";

        /// <summary>A stable id for a parameter or state name.</summary>
        public static int StringToHash(string name) {
            unchecked {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void Play(string stateName, int layer, float normalizedTime) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo(state);
        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetTrigger(int id) => parameters[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetLayerWeight(int layer, float weight) => layerWeights[layer] = weight;
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
}
