// Stand-in for Unity (UnityEngine): ParticleSystem, an effect's settings and play state (data only; no particles).
using System;

namespace UnityEngine {
    /// <summary>A particle effect's modules; the modules are shared objects, so changing a copy of one changes the system.</summary>
    public sealed class ParticleSystem : Component {
        MainModule mainModule = new MainModule();
        EmissionModule emissionModule = new EmissionModule();

        public MainModule main => mainModule;
        public EmissionModule emission => emissionModule;

        /// <summary>The system's overall settings.</summary>
        [Serializable]
        public sealed class MainModule {
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
        }

        /// <summary>How fast particles are emitted.</summary>
        [Serializable]
        public sealed class EmissionModule {
            public float rateOverTimeMultiplier = 10f;
        }
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }
}
