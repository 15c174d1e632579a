// Stand-in for UnityEngine (engine values): Random, a seeded xorshift generator (deterministic unless reseeded).
namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        static Random() { InitState(0); }

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // Uniform in [0, 1], both ends included.
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        // Float form: min and max both included.
        public static float Range(float min, float max) => min + (max - min) * value;

        // Int form: max excluded (when max < min, the range is (max, min]).
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max > min) return min + (int)(Next() % (uint)(max - min));
            return min - (int)(Next() % (uint)(min - max));
        }

        public static float RandomRange(float min, float max) => Range(min, max);
        public static int RandomRange(int min, int max) => Range(min, max);

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }
}
