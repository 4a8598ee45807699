// Stand-in for Unity's UnityEngine.Random (backed by System.Random; reset with the other static state).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>A float in [min, max] (both ends included, as in Unity).</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)rng.NextDouble();
        }
    }
}
