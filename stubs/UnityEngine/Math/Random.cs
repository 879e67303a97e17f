// Stand-in for Unity (UnityEngine): Random, the engine's shared random numbers.
using System;

namespace UnityEngine {
    /// <summary>Random numbers, points and rotations from one shared generator.</summary>
    public static class Random {
        static readonly System.Random rng = new System.Random();

        public static float value => (float)rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        /// <summary>min..max-1; min when max is not above it.</summary>
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        public static Vector3 insideUnitSphere => OnUnitSphere * MathF.Cbrt(value);
        static Vector3 OnUnitSphere {
            get {
                float z = Range(-1f, 1f), a = Range(0f, 2f * MathF.PI), r = MathF.Sqrt(1f - z * z);
                return new Vector3(r * MathF.Cos(a), r * MathF.Sin(a), z);
            }
        }
        /// <summary>A rotation drawn evenly from all rotations.</summary>
        public static Quaternion rotation {
            get {
                float u = value, a = 2f * MathF.PI * value, b = 2f * MathF.PI * value, s = MathF.Sqrt(1f - u), t = MathF.Sqrt(u);
                return new Quaternion(s * MathF.Sin(a), s * MathF.Cos(a), t * MathF.Sin(b), t * MathF.Cos(b));
            }
        }
    }
}
