// Stand-in for Unity (UnityEngine): Renderer, what would draw an object: materials and bounds (data only).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine {
    /// <summary>Materials and world bounds of something drawable. Reading material(s) makes this renderer its own copies, as Unity does.</summary>
    public class Renderer : Component {
        public bool enabled = true, receiveShadows = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        Material[] shared = new Material[0];
        [NonSerialized] readonly List<Material> own = new List<Material>();

        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set => shared = new[] { value }; }
        public Material material { get { MakeOwn(); return sharedMaterial; } set { sharedMaterial = value; own.Add(value); } }
        public Material[] materials { get { MakeOwn(); return (Material[])shared.Clone(); } set { shared = (Material[])value.Clone(); own.AddRange(value); } }

        void MakeOwn() {
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null && !own.Contains(shared[i])) {
                    shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    own.Add(shared[i]);
                }
        }

        /// <summary>World-space box around what is drawn: the mesh's bounds moved by the transform.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
}
