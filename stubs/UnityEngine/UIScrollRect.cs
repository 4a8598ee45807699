// Stand-in for Unity's UnityEngine.UI.ScrollRect: content, velocity, and the normalized position (from the content's rect and the
// ScrollRect's own, its view, as Unity does when the content is larger than the view; otherwise the value last set); no dragging or inertia.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] RectTransform m_Content;

        Vector2 m_Velocity;
        // Used along an axis where the content does not overflow the view (or there is no content): the value last set.
        Vector2 m_Stored = new Vector2(0f, 1f);

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        RectTransform ViewRect
        {
            get { return transform as RectTransform; }
        }

        // Bounds as min corner and size along one axis, in world space (no rotation or scale here).
        static void Bounds(RectTransform rt, int axis, out float min, out float size)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            float a = axis == 0 ? corners[0].x : corners[0].y;
            float b = axis == 0 ? corners[2].x : corners[2].y;
            min = Mathf.Min(a, b);
            size = Mathf.Abs(b - a);
        }

        float GetNormalizedPosition(int axis)
        {
            float stored = axis == 0 ? m_Stored.x : m_Stored.y;
            RectTransform view = ViewRect;
            if (m_Content == null || view == null)
                return stored;
            float viewMin, viewSize, contentMin, contentSize;
            Bounds(view, axis, out viewMin, out viewSize);
            Bounds(m_Content, axis, out contentMin, out contentSize);
            if (contentSize <= viewSize)
                return stored;
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        void SetNormalizedPosition(float value, int axis)
        {
            if (axis == 0)
                m_Stored.x = value;
            else
                m_Stored.y = value;
            RectTransform view = ViewRect;
            if (m_Content == null || view == null)
                return;
            float viewMin, viewSize, contentMin, contentSize;
            Bounds(view, axis, out viewMin, out viewSize);
            Bounds(m_Content, axis, out contentMin, out contentSize);
            float hiddenLength = contentSize - viewSize;
            if (hiddenLength <= 0f)
                return;
            float newContentMin = viewMin - value * hiddenLength;
            float shift = newContentMin - contentMin;
            if (Mathf.Abs(shift) > 0.01f)
            {
                Vector2 pos = m_Content.anchoredPosition;
                if (axis == 0)
                    pos.x += shift;
                else
                    pos.y += shift;
                m_Content.anchoredPosition = pos;
                m_Velocity = Vector2.zero;
            }
        }
    }
}
