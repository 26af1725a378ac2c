// Stand-in for the Unity engine's Random (stubs/UnityEngine): int Range exclusive, float Range inclusive.
namespace UnityEngine
{
    public static class Random
    {
        // The setting UNITY_RANDOM_SEED makes a run repeatable.
        static System.Random rng = int.TryParse(System.Environment.GetEnvironmentVariable("UNITY_RANDOM_SEED"), out var seed) ? new System.Random(seed) : new System.Random();

        /// <summary>
        /// Never reaches 1 here, since NextDouble stays below 1, while Unity's Random.value can
        /// return 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }
}
