// Stand-in for Unity (UI): alpha, interactivity and raycast blocking for a subtree.
namespace UnityEngine {
    /// <summary>Fades and locks everything under its object; alpha 0 hides it from the screen print.</summary>
    public class CanvasGroup : Behaviour {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
