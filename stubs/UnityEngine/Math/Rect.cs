// Stand-in for Unity (UnityEngine): Rect, a 2D rectangle by position and size.
using System;

namespace UnityEngine {
    /// <summary>An axis-aligned rectangle: x, y of its minimum corner, width and height.</summary>
    [Serializable]
    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public Vector2 size => new Vector2(width, height);
        public Vector2 min => new Vector2(x, y);
        public Vector2 max => new Vector2(x + width, y + height);
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
    }
}
