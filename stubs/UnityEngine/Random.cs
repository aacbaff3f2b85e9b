// Stand-in for Unity's Random: a static generator over System.Random (Range(int,int) excludes
// the top, Range(float,float) includes it).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();
        static readonly object s_lock = new object();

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
    }
}
