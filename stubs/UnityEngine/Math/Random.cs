// Stand-in for UnityEngine.Random (Unity engine, not available here): repeatable pseudo-random numbers from one
// System.Random seeded 0; InitState(seed) restarts the sequence (EngineLoop.Reset calls it).
namespace UnityEngine
{
    public sealed class Random
    {
        private static System.Random s_random = new System.Random(0);

        public static void InitState(int seed)
        {
            s_random = new System.Random(seed);
        }

        /// <summary>Random float in [0, 1].</summary>
        public static float value { get { return (float)s_random.NextDouble(); } }

        /// <summary>Random float between min and max (inclusive, either order).</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>Random int in [min, max); min when they are equal; (max, min] when max is below min (as Unity).</summary>
        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + (long)(s_random.NextDouble() * ((long)max - min)));
            if (min > max) return (int)(min - (long)(s_random.NextDouble() * ((long)min - max)));
            return min;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    float sq = v.sqrMagnitude;
                    if (sq <= 1f && sq > 1e-6f) return v / Mathf.Sqrt(sq);
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }

        /// <summary>Uniformly distributed random rotation.</summary>
        public static Quaternion rotation
        {
            get
            {
                double u1 = s_random.NextDouble();
                double u2 = s_random.NextDouble() * 2.0 * System.Math.PI;
                double u3 = s_random.NextDouble() * 2.0 * System.Math.PI;
                double a = System.Math.Sqrt(1.0 - u1);
                double b = System.Math.Sqrt(u1);
                return new Quaternion((float)(a * System.Math.Sin(u2)), (float)(a * System.Math.Cos(u2)),
                    (float)(b * System.Math.Sin(u3)), (float)(b * System.Math.Cos(u3)));
            }
        }

        public static Quaternion rotationUniform { get { return rotation; } }
    }
}
