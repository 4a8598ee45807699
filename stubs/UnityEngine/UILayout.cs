// Stand-in for Unity's UnityEngine.UI.HorizontalLayoutGroup, Shadow and Outline; Canvas.ForceUpdateCanvases does the layout.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        [SerializeField] float m_Spacing = 0f;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }

        // Active children left to right: anchoredPosition.x = left edge + width * pivot.x, Unity's numbers for children
        // anchored at the group's left (y is left alone). The group's own width becomes their widths plus the spacing between them.
        internal void LayOut()
        {
            RectTransform self = transform as RectTransform;
            if (self == null)
                return;
            float x = 0f;
            int count = 0;
            foreach (Transform child in transform)
            {
                RectTransform rt = child as RectTransform;
                if (rt == null || !child.gameObject.activeSelf)
                    continue;
                if (count > 0)
                    x += m_Spacing;
                float width = rt.rect.width;
                Vector2 pos = rt.anchoredPosition;
                pos.x = x + width * rt.pivot.x;
                rt.anchoredPosition = pos;
                x += width;
                count++;
            }
            Vector2 size = self.sizeDelta;
            size.x = x;
            self.sizeDelta = size;
        }
    }

    public class Shadow : MonoBehaviour
    {
    }

    public class Outline : Shadow
    {
    }
}
