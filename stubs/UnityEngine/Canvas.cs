// Stand-in for Unity's UnityEngine.Canvas: no drawing; ForceUpdateCanvases lays out the horizontal layout groups, and the
// engine calls it at the end of each frame, as Unity lays out the canvas before drawing it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>
        /// Lays out every active HorizontalLayoutGroup, innermost first: its active children are placed left to right
        /// (anchored top-left, as Unity's layout group does) and the group's width becomes
        /// padding + the children's widths + spacing between them.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
            List<HorizontalLayoutGroup> groups = new List<HorizontalLayoutGroup>();
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (go == null || !go.activeInHierarchy)
                    continue;
                foreach (HorizontalLayoutGroup group in go.GetComponents<HorizontalLayoutGroup>())
                {
                    if (group.enabled)
                        groups.Add(group);
                }
            }
            // Deepest first, so a group's size is known before its parent group lays it out (stable for equal depths).
            List<HorizontalLayoutGroup> ordered = groups.OrderByDescending(g => Depth(g.transform)).ToList();
            foreach (HorizontalLayoutGroup group in ordered)
                group.LayOut();
        }

        static int Depth(Transform t)
        {
            int depth = 0;
            for (Transform p = t.parent; p != null; p = p.parent)
                depth++;
            return depth;
        }
    }
}
