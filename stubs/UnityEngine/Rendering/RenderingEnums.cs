// Stand-in for Unity (UnityEngine.Rendering): the rendering enums the scripts set.
namespace UnityEngine.Rendering {
    public enum AmbientMode { Skybox, Trilight, Flat = 3, Custom }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
