/*
 * Builds an offscreen turntable for a plane or a cannon. Awake creates a camera and two
 * directional lights that only see layer 31, and the camera renders into a transparent
 * RenderTexture exposed as Texture. Show builds a plane's art and ShowCannon builds an artillery
 * piece for a team. Each replaces the previous model, moves it to a point high above the world,
 * puts it on that layer and places the camera from its renderer bounds. Update then spins
 * whichever model is present.
 */
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Renders a plane model (the real art) slowly turning under its own little
    /// light onto a RenderTexture the editor shows inside the register. The model
    /// sits far below the world in its own layer: the main camera and minimap
    /// camera never see it.
    /// </summary>
    public class PlanePreview : MonoBehaviour
    {
        /// <summary>
        /// Layer 31 is set in the camera's culling mask, in both lights' culling masks and on every
        /// transform of the model, so the preview and the scene neither draw nor light each other.
        /// </summary>
        public const int Layer = 31;
        static readonly Vector3 Origin = new Vector3(0f, 9000f, 0f);

        /// <summary>
        /// Current turntable angle in degrees. It is kept across model swaps, so a new model
        /// appears at the angle the old one had reached.
        /// </summary>
        float yaw = 35f;
        int shownSkin = -1;
        int shownCannon = -1;

        Camera cam;
        GameObject model;
        Light lamp;
        PlaneDef shown;

        public RenderTexture Texture { get; private set; }

        void Awake()
        {
            // 900 by 375 with a 24-bit depth buffer and 4x multisampling. The clear colour below
            // has zero alpha, so only the model shows where the texture is drawn.
            Texture = new RenderTexture(900, 375, 24, RenderTextureFormat.ARGB32) { antiAliasing = 4 };

            var camGo = new GameObject("PreviewCam");
            camGo.transform.SetParent(transform, false);
            cam = camGo.AddComponent<Camera>();
            cam.targetTexture = Texture;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            cam.cullingMask = 1 << Layer;
            cam.fieldOfView = 26f;
            cam.nearClipPlane = 0.5f;
            cam.farClipPlane = 200f;

            var lampGo = new GameObject("PreviewLamp");
            lampGo.transform.SetParent(transform, false);
            lamp = lampGo.AddComponent<Light>();
            lamp.type = LightType.Directional;
            lamp.intensity = 1.7f;
            lamp.color = new Color(1f, 0.97f, 0.9f);
            lamp.cullingMask = 1 << Layer;
            lamp.transform.rotation = Quaternion.Euler(38f, 150f, 0f);

            var fillGo = new GameObject("PreviewFill");
            fillGo.transform.SetParent(transform, false);
            var fill = fillGo.AddComponent<Light>();
            fill.type = LightType.Directional;
            fill.intensity = 0.7f;
            fill.color = new Color(1f, 0.93f, 0.8f);
            fill.cullingMask = 1 << Layer;
            fill.transform.rotation = Quaternion.Euler(-20f, -30f, 0f);
        }

        void OnDestroy()
        {
            if (Texture != null)
            {
                Texture.Release();
                Destroy(Texture);
            }
            // The model has no parent, so it is not destroyed with this object.
            if (model != null) Destroy(model);
        }

        public void ShowCannon(Team team)
        {
            // Rebuilds only when the team changes or the model is gone. Clearing shown and
            // shownSkin makes the next Show call rebuild, even for the same plane and skin.
            if (shownCannon == (int)team && model != null) return;
            shownCannon = (int)team;
            shown = null;
            shownSkin = -1;
            if (model != null) Destroy(model);
            var cat = BattleCatalog.I;
            if (cat == null || cat.artillery == null) return;

            model = UnitFactory.Make(cat.artillery, "PreviewCannon",
                cat.tankScale * 1.4f, cat.artilleryYaw, Origin,
                Quaternion.identity, team);
            foreach (var c in model.GetComponentsInChildren<Collider>())
                Destroy(c);
            model.transform.rotation = Quaternion.Euler(10f, yaw, 0f);
            foreach (var t in model.GetComponentsInChildren<Transform>())
                t.gameObject.layer = Layer;

            // Bounds start from the first renderer rather than from the zero box at Origin, which
            // Encapsulate would otherwise keep inside the box. With no renderers it stays a zero
            // box at Origin and span is 0.
            var bounds = new Bounds(Origin, Vector3.zero);
            bool first = true;
            foreach (var r in model.GetComponentsInChildren<Renderer>())
            {
                if (first) { bounds = r.bounds; first = false; }
                else bounds.Encapsulate(r.bounds);
            }
            // The distance is the bounds diagonal. Extents (3, 2, 6) give a magnitude of 7 and a
            // span of 14, so the camera sits 14 units behind and 1.2 above Origin, aimed at the
            // bounds centre.
            float span = bounds.extents.magnitude * 2f;
            cam.transform.position = Origin + new Vector3(0f, 1.2f, -span);
            cam.transform.LookAt(bounds.center);
        }

        public void Show(PlaneDef def, int skin)
        {
            if (def == shown && skin == shownSkin && model != null) return;
            shown = def;
            shownSkin = skin;
            shownCannon = -1;
            if (model != null) Destroy(model);

            model = PlaneFactory.BuildArt(def, skin); // what the player will actually fly
            model.name = "PreviewPlane";
            model.transform.position = Origin;
            model.transform.rotation = Quaternion.Euler(10f, yaw, 0f); // a little nose-up, like a splash pose
            foreach (var t in model.GetComponentsInChildren<Transform>())
                t.gameObject.layer = Layer;

            // Frame the camera around the combined bounds of the model parts.
            var bounds = new Bounds(Origin, Vector3.zero);
            bool first = true;
            foreach (var r in model.GetComponentsInChildren<Renderer>())
            {
                if (first) { bounds = r.bounds; first = false; }
                else bounds.Encapsulate(r.bounds);
            }
            // Planes use 1.55 instead of 2. The same extents of magnitude 7 put the camera 10.85
            // units back, aimed at Origin rather than at the bounds centre.
            float span = bounds.extents.magnitude * 1.55f;
            cam.transform.position = Origin + new Vector3(0f, 1.2f, -span);
            cam.transform.LookAt(Origin);
        }

        void Update()
        {
            if (model == null) return;
            // Unscaled time keeps the turn going while timeScale is 0. At 24 degrees a second the
            // model makes one full turn every 15 seconds, and the 10 degree pitch is reapplied
            // each frame.
            yaw += 24f * Time.unscaledDeltaTime;
            model.transform.rotation = Quaternion.Euler(10f, yaw, 0f);
        }
    }
}
