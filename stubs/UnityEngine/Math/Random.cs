// Stand-in for the Unity engine (UnityEngine): Random, a seedable random source.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random source = new System.Random();

        /// <summary>
        /// Reseeds a System.Random, so the numbers that follow a given seed differ from those
        /// Unity's own generator gives for that seed.
        /// </summary>
        public static void InitState(int seed)
        {
            source = new System.Random(seed);
        }

        public static float value => source.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            return min < max ? source.Next(min, max) : min - source.Next(min - max);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * 2f * Mathf.PI;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = value * 2f * Mathf.PI;
                float r = Mathf.Sqrt(1f - z * z);
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
    }
}
