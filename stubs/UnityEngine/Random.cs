// Stand-in for Unity's UnityEngine.Random (backed by System.Random; reset with the other static state).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>Unity's seeding call; tests use it for repeatable runs.</summary>
        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        /// <summary>A float in [min, max] (both ends included, as in Unity).</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)rng.NextDouble();
        }

        /// <summary>An int in [min, max) (max excluded, as in Unity); min when max &lt;= min.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min)
                return min;
            return rng.Next(min, max);
        }

        public static float value
        {
            get { return (float)rng.NextDouble(); }
        }
    }
}
