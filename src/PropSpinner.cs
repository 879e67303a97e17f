using UnityEngine;

namespace WWFlyers
{
    /// Spins a propeller about its thinnest mesh axis, around the mesh's bounds centre.
    /// Turns itself off when there is no mesh.
    public class PropSpinner : MonoBehaviour
    {
        public float degreesPerSecond = 1500f;
        Vector3 localAxis = Vector3.forward;
        Vector3 localHub;

        void Start()
        {
            var mf = GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) { enabled = false; return; }
            var e = mf.sharedMesh.bounds.size;
            // The thinnest bounds axis is taken as the shaft; with equal extents, x wins over y
            // and y wins over z.
            localAxis = e.x <= e.y && e.x <= e.z ? Vector3.right
                      : e.y <= e.z ? Vector3.up : Vector3.forward;
            // Props are modelled about their own shaft, not the object's pivot — orbiting
            // the origin would throw the hub halfway across the sky on the first frame.
            localHub = mf.sharedMesh.bounds.center;
        }

        void Update()
        {
            // Axis and hub are changed to world space every frame, so the spin follows the plane
            // as it moves and turns.
            transform.RotateAround(transform.TransformPoint(localHub),
                                   transform.TransformDirection(localAxis),
                                   degreesPerSecond * Time.deltaTime);
        }
    }
}
