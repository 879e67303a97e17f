// Stand-in for Unity (UnityEngine): Color32, an RGBA colour with byte channels.
using System;

namespace UnityEngine {
    /// <summary>An RGBA colour with byte channels, convertible to and from Color.</summary>
    [Serializable]
    public struct Color32 {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a));
        static byte Byte(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);
    }
}
