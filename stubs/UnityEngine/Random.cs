// Stand-in for Unity's Random: a static generator over System.Random (Range(int,int) excludes
// the top, Range(float,float) includes it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();
        static readonly object s_lock = new object();

        public static void InitState(int seed)
        {
            lock (s_lock) s_rng = new System.Random(seed);
        }

        /// <summary>min inclusive, max exclusive; min when they are equal.</summary>
        public static int Range(int min, int max)
        {
            lock (s_lock)
            {
                if (min < max) return s_rng.Next(min, max);
                if (min > max) return max + 1 + s_rng.Next(min - max);   // (max, min]
                return min;
            }
        }

        /// <summary>min and max inclusive.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value
        {
            get
            {
                const int steps = 1 << 24;
                lock (s_lock) return s_rng.Next(steps + 1) / (float)steps;
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float ang = value * 2f * Mathf.PI, rad = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(ang) * rad, Mathf.Sin(ang) * rad);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float zz = Range(-1f, 1f), ang = value * 2f * Mathf.PI, rr = Mathf.Sqrt(1f - zz * zz);
                return new Vector3(Mathf.Cos(ang) * rr, Mathf.Sin(ang) * rr, zz);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);

        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
    }
}
