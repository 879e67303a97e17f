using UnityEngine;

namespace WWFlyers {
    /// <summary>
    /// The plane's twin machine guns: tracer bullets from alternate barrels while firing,
    /// carrying the plane's own velocity. A bot's aim is bent toward its target by assist.
    /// </summary>
    public class PlaneGuns : MonoBehaviour {
        public bool firing;
        public Damageable assistTarget;
        public float assist;                   // 0..1, how far a shot bends toward the lead point
        public float rate = 12f, bulletSpeed = 430f, damage = 5f;

        float next;
        bool left;
        Owner owner;
        PlaneController pc;

        void Start() {
            owner = GetComponent<Owner>();
            pc = GetComponent<PlaneController>();
        }

        void Update() {
            if (!firing || Time.time < next) return;
            next = Time.time + 1f / rate;
            left = !left;
            var from = transform.TransformPoint(new Vector3(left ? -0.45f : 0.45f, 0.7f, 3.4f));
            var dir = transform.forward;
            if (assistTarget != null && !assistTarget.Dead && assist > 0f) {
                var to = assistTarget.transform.position - from;
                if (assistTarget.TryGetComponent(out PlaneController tpc)) to += tpc.Velocity * (to.magnitude / bulletSpeed);
                // Only a target already near the nose pulls the shot.
                if (Vector3.Angle(dir, to) < 12f) dir = Vector3.Slerp(dir, to.normalized, assist);
            }
            // A client's own shots are visual only: the server's copy of the plane fires the real ones.
            if (Net.NetSession.IsClientMode) Tracer.FireVisual(from, dir, bulletSpeed, 0.18f, pc.Velocity);
            else Tracer.Fire(from, Quaternion.LookRotation(dir), owner, bulletSpeed, damage, pc.Velocity);
            if (left && FxLibrary.I != null) FxLibrary.Play(FxLibrary.I.gunShots, from, 0.5f);
        }
    }
}
