// Stand-in for UnityEngine.Random: a seedable pseudo-random source.
namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random s_Rng = new System.Random();
        static int s_Seed;

        public static int seed { get { return s_Seed; } set { s_Seed = value; s_Rng = new System.Random(value); } }
        /// <summary>
        /// Never returns 1 in this stub, unlike Unity, whose value includes 1.
        /// </summary>
        public static float value { get { return (float)s_Rng.NextDouble(); } }

        public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }
        public static int Range(int min, int max)
        {
            if (max == min) return min;
            return max > min ? s_Rng.Next(min, max) : s_Rng.Next(max + 1, min + 1);
        }
    }
}
