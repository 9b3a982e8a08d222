// Stand-in for Unity's Random.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Draws every value from one shared System.Random, which InitState replaces with a seeded one.
    /// </summary>
    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// A seed repeats System.Random's sequence, not the numbers Unity gives for the same seed.
        /// </summary>
        public static void InitState(int seed) { rng = new System.Random(seed); }

        // 0..1 with both ends included.
        public static float value => (float)(rng.Next() / (double)(int.MaxValue - 1));

        public static float Range(float min, float max) { return min + (max - min) * value; }

        // max is excluded; equal bounds give min; reversed bounds give a value in (max, min].
        public static int Range(int min, int max)
        {
            if (min < max) return rng.Next(min, max);
            if (min == max) return min;
            return min - rng.Next(0, min - max);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = 2.0 * rng.NextDouble() - 1.0;
                double a = 2.0 * Math.PI * rng.NextDouble();
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = 2.0 * Math.PI * rng.NextDouble();
                double r = Math.Sqrt(value);
                return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)));
            }
        }

        public static Quaternion rotation => rotationUniform;

        public static Quaternion rotationUniform
        {
            get
            {
                double u1 = rng.NextDouble(), u2 = 2.0 * Math.PI * rng.NextDouble(), u3 = 2.0 * Math.PI * rng.NextDouble();
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }
    }
}
