// Stand-in for Unity (UnityEngine): Camera, a view into the scene; nothing is drawn, but projections are real.
using UnityStandIn;

namespace UnityEngine {
    /// <summary>A perspective camera projecting onto the screen (or its target texture).</summary>
    public sealed class Camera : Behaviour {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main => World.Cameras.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));

        int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Pixels from the lower-left corner; z is the depth in front of the camera (negative behind it).</summary>
        public Vector3 WorldToScreenPoint(Vector3 p) {
            var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z, w = h * PixelWidth / PixelHeight;
            return new Vector3((v.x / w + 1f) * 0.5f * PixelWidth, (v.y / h + 1f) * 0.5f * PixelHeight, v.z);
        }

        internal override void Attached() => World.Cameras.Add(this);
        internal override void Detached() => World.Cameras.Remove(this);
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor, Depth, Nothing }
}
