using UnityEngine;
using UnityEngine.InputSystem;

namespace WWFlyers
{
    /// Maps keyboard, mouse, gamepad and joystick input to the plane controls.
    public class PlaneInput : MonoBehaviour
    {
        // Default is invert pitch off; stored in player prefs.
        public static bool InvertPitch
        {
            // Stored as an int because PlayerPrefs has no bool; any value other than 1 reads as
            // off.
            get => PlayerPrefs.GetInt("ww_invert_pitch", 0) == 1;
            // Saved at once so the setting survives a crash or a quit without a clean shutdown.
            set { PlayerPrefs.SetInt("ww_invert_pitch", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        // Mouse aim: mouse movement pushes a virtual stick; when the mouse is still
        // the stick drifts back to centre so level flight is easy.
        public float mouseSensitivity = 0.0025f; // stick deflection per pixel of mouse movement
        /// <summary>
        /// At 0.6 a fully deflected mouse stick takes about 1.7 s of stillness to return to centre.
        /// </summary>
        public float mouseRecentre = 0.6f;       // stick units/sec drift back to 0 when the mouse is still
        public bool UseMouseAim = true;

        InputAction move, pad, yaw, throttle, fire, bomb, cam, look;
        Vector2 mouseStick;

        /// <summary>WASD / left stick: pitch(y) roll(x).</summary>
        public Vector2 Stick { get; private set; }
        /// <summary>Q/E or LB/RB: ±1.</summary>
        public float Yaw { get; private set; }
        /// <summary>Shift/Ctrl or right stick up/down: throttle delta per frame.</summary>
        public float ThrottleDelta { get; private set; }
        public bool Fire { get; private set; }
        public bool Bomb { get; private set; }
        public bool CameraToggle { get; private set; }

        void OnEnable()
        {
            move = new InputAction("Move", InputActionType.Value);
            // Up is bound to S and Down to W, so W pushes the nose down and S pulls it up, like a
            // stick pushed forward.
            move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/s").With("Down", "<Keyboard>/w")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");

            pad = new InputAction("Pad", InputActionType.Value, "<Gamepad>/leftStick");
            // A joystick feeds the same action as the gamepad left stick, so both share the dead
            // zone and pitch flip below.
            pad.AddBinding("<Joystick>/stick");

            yaw = new InputAction("Yaw", InputActionType.Value);
            yaw.AddCompositeBinding("1DAxis").With("Negative", "<Keyboard>/q").With("Positive", "<Keyboard>/e");
            yaw.AddCompositeBinding("1DAxis").With("Negative", "<Gamepad>/leftShoulder").With("Positive", "<Gamepad>/rightShoulder");

            throttle = new InputAction("Throttle", InputActionType.Value);
            throttle.AddCompositeBinding("1DAxis").With("Negative", "<Keyboard>/leftCtrl").With("Positive", "<Keyboard>/leftShift");
            // The right stick's y feeds the same axis as Shift/Ctrl, giving a throttle change per
            // frame in -1..1.
            throttle.AddBinding("<Gamepad>/rightStick/y");

            fire = new InputAction("Fire", InputActionType.Button);
            fire.AddBinding("<Mouse>/leftButton");
            fire.AddBinding("<Keyboard>/space");
            fire.AddBinding("<Gamepad>/rightTrigger");
            fire.AddBinding("<Joystick>/trigger");
            fire.AddBinding("<Gamepad>/buttonWest");
            fire.AddBinding("<Joystick>/button0");

            bomb = new InputAction("Bomb", InputActionType.Button);
            bomb.AddBinding("<Mouse>/rightButton");
            bomb.AddBinding("<Keyboard>/b");
            bomb.AddBinding("<Gamepad>/buttonSouth");
            bomb.AddBinding("<Gamepad>/leftTrigger");
            bomb.AddBinding("<Joystick>/button2");
            bomb.AddBinding("<Gamepad>/buttonEast");
            bomb.AddBinding("<Joystick>/button1");

            cam = new InputAction("Camera", InputActionType.Button);
            cam.AddBinding("<Keyboard>/z");
            cam.AddBinding("<Keyboard>/c");
            cam.AddBinding("<Gamepad>/buttonNorth");

            // Read even while mouse aim is off.
            look = new InputAction("Look", InputActionType.Value, "<Mouse>/delta");

            // Actions built in code are disabled until enabled; none of them reads input before
            // this.
            foreach (var a in new[] { move, pad, yaw, throttle, fire, bomb, cam, look }) a.Enable();
        }

        void OnDisable()
        {
            // The null-conditional covers OnDisable running before OnEnable has built the actions.
            foreach (var a in new[] { move, pad, yaw, throttle, fire, bomb, cam, look }) a?.Disable();
        }

        void Update()
        {
            // While UI is blocking, the pilot's hands are off the controls.
            if (GameUI.UiBlocking) { Stick = Vector2.zero; Yaw = 0; ThrottleDelta = 0; Fire = false; Bomb = false; CameraToggle = false; return; }

            var k = move.ReadValue<Vector2>();
            var m = look.ReadValue<Vector2>();
            var p = pad.ReadValue<Vector2>();

            // A squared length of 0.02 is a radius of about 0.14, so pad drift below that leaves
            // mouse aim in charge.
            bool padUsed = p.sqrMagnitude > 0.02f;
            // The pad's y is flipped so stick-forward matches the inverted W/S keyboard pitch.
            p.y = -p.y;

            // Mouse aim applies only while the cursor is locked, so a free cursor used on menus
            // never steers.
            if (UseMouseAim && Cursor.lockState == CursorLockMode.Locked)
            {
                // Mouse movement accumulates into the virtual stick, capped at full deflection.
                mouseStick += new Vector2(m.x, -m.y) * mouseSensitivity;
                // Normalising caps the virtual stick at full deflection without changing its
                // direction.
                if (mouseStick.sqrMagnitude > 1f) mouseStick.Normalize();
                // Recentring runs only on frames with almost no mouse motion, so steady movement
                // holds its deflection.
                if (m.sqrMagnitude < 0.01f) mouseStick = Vector2.MoveTowards(mouseStick, Vector2.zero, mouseRecentre * Time.deltaTime);

                // A deflected pad stick overrides the mouse.
                Stick = Vector2.ClampMagnitude(k + p + (padUsed ? Vector2.zero : mouseStick), 1f);
            }
            else
            {
                // Keyboard and pad are summed and clamped, so pressing both can never exceed full
                // deflection.
                Stick = Vector2.ClampMagnitude(k + p, 1f);
            }

            // Applied after the clamp, so inversion flips every source at once, mouse included.
            if (InvertPitch) Stick = new Vector2(Stick.x, -Stick.y);
            Yaw = yaw.ReadValue<float>();
            ThrottleDelta = throttle.ReadValue<float>();
            Fire = fire.IsPressed();
            // Bomb and camera fire once per press; Fire stays true while held, for continuous
            // shooting.
            Bomb = bomb.WasPressedThisFrame();
            CameraToggle = cam.WasPressedThisFrame();
        }
    }
}
