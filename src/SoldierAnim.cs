/*
 * Plays a soldier's animator from its movement and from event calls, and keeps a rifle posed in
 * its right hand. Start must succeed first: it loads the shared controller once, finds the hand
 * bone, attaches and scales the rifle, and sets ready, which every other method checks. OnShoot,
 * OnGrenade, SetEngaged and the Damaged event set triggers, flags or timers. Update turns root
 * movement into a smoothed speed, decides whether the soldier aims, blends the holding layer and
 * runs the end-of-round salute.
 */
using UnityEngine;

namespace WWFlyers {
    /// Drives a soldier's rig from the SoldierAnimator graph. Cosmetic only: speed is derived
    /// from how the root transform moves each frame.
    public class SoldierAnim : MonoBehaviour {
        static readonly int pSpeed = Animator.StringToHash("Speed");
        static readonly int pAim = Animator.StringToHash("Aim");
        static readonly int pShoot = Animator.StringToHash("Shoot");
        static readonly int pShootIdx = Animator.StringToHash("ShootIdx");
        static readonly int pHit = Animator.StringToHash("Hit");
        static readonly int pHitIdx = Animator.StringToHash("HitIdx");
        static readonly int pSalute = Animator.StringToHash("Salute");
        static readonly int pGrenade = Animator.StringToHash("Grenade");
        /// <summary>
        /// Shared by all soldiers. If the load fails, the next Start tries again.
        /// </summary>
        static RuntimeAnimatorController ctrl;
        public GameObject rifle;
        public static Vector3 RiflePos = Vector3.zero;
        public static Vector3 AimEuler = new Vector3(5f, 227f, 245f);
        public static Vector3 HoldEuler = new Vector3(40f, 147f, 180f);
        public static float RifleFraction = 0.55f;       // rifle length as fraction of body height
        Animator an;
        Damageable dmg;
        Transform handR, rifleT;
        Vector3 last;
        float spd, aimUntil;
        bool engaged, ready, saluted;

        void Start() {
            an = GetComponentInChildren<Animator>();
            if (an == null) return;
            if (Application.isBatchMode) { an.enabled = false; return; }   // headless server never renders
            if (ctrl == null)
                ctrl = Resources.Load<RuntimeAnimatorController>("SoldierAnimator");
            if (ctrl == null) {
                Debug.LogWarning("SoldierAnimator controller missing: run WW Flyers > Build Soldier Animator");
                an.enabled = false;
                return;
            }
            an.runtimeAnimatorController = ctrl;
            an.applyRootMotion = false;                 // we set the root transform, not the clip
            an.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            foreach (var t in GetComponentsInChildren<Transform>())
                if (t.name == "hand.R") { handR = t; break; }
            if (rifle != null && handR != null) AttachRifle();
            // A random start time in Move keeps soldiers spawned together from stepping in sync.
            an.Play("Move", 0, Random.value);
            last = transform.position;
            ready = true;
            dmg = GetComponent<Damageable>();
            if (dmg != null) dmg.Damaged += OnDamaged;
        }

        void OnDestroy() {
            if (dmg != null) dmg.Damaged -= OnDamaged;
        }

        void AttachRifle() {
            var r = Object.Instantiate(rifle, handR);
            // Destroy is deferred, so these colliders are removed at the end of the frame.
            foreach (var c in r.GetComponentsInChildren<Collider>()) Destroy(c);
            rifleT = r.transform;
            var b = new Bounds();
            bool first = true;
            foreach (var rr in r.GetComponentsInChildren<Renderer>()) {
                if (first) { b = rr.bounds; first = false; } else b.Encapsulate(rr.bounds);
            }
            // The largest world-space extent of the rifle is used as its length.
            float dim = Mathf.Max(b.size.x, b.size.y, b.size.z);
            float height = 4.3f;
            Transform head = null, toe = null;
            foreach (var t in GetComponentsInChildren<Transform>()) {
                if (t.name == "Head_end") head = t;
                else if (t.name == "toe.L") toe = t;
            }
            // Body height is the gap from head to toe, at least 1. It is 4.3 when either bone is
            // missing.
            if (head != null && toe != null) height = Mathf.Max(1f, Mathf.Abs(head.position.y - toe.position.y));
            // For example, height 4.3, RifleFraction 0.55 and dim 2 give a scale of about 1.18, so
            // the rifle becomes about 2.37 long.
            if (dim > 1e-3f) rifleT.localScale = Vector3.one * (height * RifleFraction / dim);
            // RiflePos is given in body heights. Dividing by the hand's scale converts it into
            // hand-local units.
            rifleT.localPosition = RiflePos * height / Mathf.Max(1e-4f, handR.lossyScale.x);
            rifleT.localRotation = Quaternion.Euler(HoldEuler);
        }

        public void OnShoot() {
            if (!ready) return;
            aimUntil = Time.time + 1.6f;
            // Shoot is triggered only if layer 0 is already in Aim. Otherwise only the aim timer
            // is extended.
            if (an.GetCurrentAnimatorStateInfo(0).IsName("Aim")) {
                an.SetInteger(pShootIdx, Random.Range(0, 3));
                an.SetTrigger(pShoot);
            }
        }

        public void SetEngaged(bool on) { engaged = on; }

        void OnDamaged(float _) {
            // Dead soldiers play no hit reaction.
            if (!ready || (dmg != null && dmg.Dead)) return;
            an.SetInteger(pHitIdx, Random.Range(0, 5));
            an.SetTrigger(pHit);
        }

        public void OnGrenade() {
            if (!ready) return;
            aimUntil = Time.time + 2.2f;
            an.SetTrigger(pGrenade);
        }

        float holdW = 1f;
        float saluteAt = -1f;

        void Update() {
            if (!ready) return;
            float dt = Time.deltaTime;
            if (dt <= 0f) return;
            var p = transform.position;
            var d = p - last; d.y = 0f;
            last = p;
            // Horizontal speed in units per second, eased at rate 10 so single-frame jumps are
            // damped.
            spd = Mathf.Lerp(spd, d.magnitude / dt, 1f - Mathf.Exp(-10f * dt));
            bool over = MatchManager.RoundOver;
            if (over && !saluted) {
                // Each soldier waits a random 0.8 to 3.5 s after the round ends. It then salutes
                // once if it is alive and its team won or no team won.
                if (saluteAt < 0f) saluteAt = Time.time + Random.Range(0.8f, 3.5f);
                else if (Time.time >= saluteAt && dmg != null && !dmg.Dead) {
                    var m = MatchManager.I;
                    if (m == null || m.Winner == Team.None || m.Winner == dmg.team) {
                        saluted = true;
                        an.SetTrigger(pSalute);
                    }
                }
            }
            // Resetting when play resumes allows a salute again in the next round.
            if (!over) { saluteAt = -1f; saluted = false; }

            // Aiming needs engagement or a recent shot or grenade, a speed under 1.5 units/s, and
            // a round that is still running.
            bool aiming = (engaged || Time.time < aimUntil) && spd < 1.5f && !over;
            an.SetFloat(pSpeed, spd);
            an.SetBool(pAim, aiming);
            float want = (aiming || saluted) ? 0f : 1f;
            // The layer 1 weight moves 6 per second, so a full switch takes about 0.17 s.
            holdW = Mathf.MoveTowards(holdW, want, dt * 6f);
            an.SetLayerWeight(1, holdW);
            if (rifleT != null) {
                if (saluted) {
                    // During a salute the rifle eases toward pointing straight up in world space,
                    // at rate 8.
                    rifleT.rotation = Quaternion.Slerp(rifleT.rotation,
                        Quaternion.LookRotation(Vector3.up, -transform.forward) * Quaternion.Euler(0f, 90f, 0f),
                        1f - Mathf.Exp(-8f * dt));
                } else {
                    // Otherwise the hand-local rotation blends from the aim pose to the hold pose
                    // by the same layer weight.
                    rifleT.localRotation = Quaternion.Slerp(Quaternion.Euler(AimEuler), Quaternion.Euler(HoldEuler), holdW);
                }
            }
        }
    }
}
