// Stand-in for Unity (UI): the root of a screen overlay; the screen print walks every canvas.
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>How a canvas is drawn; only screen overlays are used.</summary>
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// <summary>A UI root drawn over the screen; higher sortingOrder draws on top.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour {
        /// <summary>Every canvas made since the last reset, in creation order (the scene's order).</summary>
        internal static readonly List<Canvas> all = new List<Canvas>();

        public RenderMode renderMode;
        public int sortingOrder;

        internal override void Attached() => all.Add(this);
        internal override void Detached() => all.Remove(this);
    }
}
