// Stand-in for Unity's UnityEngine.Graphics (activeTier only) and UnityEngine.Rendering.GraphicsTier (kept in UnityEngine here).
namespace UnityEngine
{
    public enum GraphicsTier
    {
        Tier1 = 0
    }

    public static class Graphics
    {
        static GraphicsTier tier = GraphicsTier.Tier1;

        public static GraphicsTier activeTier
        {
            get { return tier; }
            set { tier = value; }
        }
    }
}
