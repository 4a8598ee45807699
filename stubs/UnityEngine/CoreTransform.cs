// Stand-in for Unity's UnityEngine.Transform and RectTransform: a plain hierarchy (world = parent + local; no rotation or scale maths).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] private Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();

        internal void TakeOver(Transform old)
        {
            m_LocalPosition = old.m_LocalPosition;
            m_LocalScale = old.m_LocalScale;
            m_LocalRotation = old.m_LocalRotation;
            parentT = old.parentT;
            children = old.children;
            foreach (Transform c in children) c.parentT = this;
            if (!ReferenceEquals(parentT, null))
                parentT.children[parentT.children.IndexOf(old)] = this;
        }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }

        public Vector3 position
        {
            get { return ReferenceEquals(parentT, null) ? m_LocalPosition : parentT.position + m_LocalPosition; }
            set { m_LocalPosition = ReferenceEquals(parentT, null) ? value : value - parentT.position; }
        }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value); }
        }

        public int childCount { get { return children.Count; } }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here, where Unity
        /// throws its own UnityException.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }

        /// <summary>A direct child by name ("a/b" walks down).</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform found = null;
                foreach (Transform c in t.children)
                    if (c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            if (!ReferenceEquals(parentT, null)) parentT.children.Remove(this);
            parentT = Object.IsNull(p) ? null : p;
            if (!ReferenceEquals(parentT, null)) parentT.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.ActiveChanged(gameObject, was);
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, while Unity uses this call to reorder root
            // objects within the scene.
            if (ReferenceEquals(parentT, null)) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
        }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        public Vector2 anchoredPosition
        {
            // anchoredPosition here is just the x and y of localPosition, ignoring the anchors. In
            // Unity it is measured from the anchor reference point, so the two agree only when the
            // anchors coincide with the parent's pivot.
            get { Vector3 p = localPosition; return new Vector2(p.x, p.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(m_SizeDelta.x * m_Pivot.x, m_SizeDelta.y * m_Pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta = m_SizeDelta - d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * (1 - m_Pivot.x), d.y * (1 - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(m_SizeDelta.x * (1 - m_Pivot.x), m_SizeDelta.y * (1 - m_Pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta = m_SizeDelta + d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
            }
        }

        public Rect rect
        {
            // The rect size here is sizeDelta alone. In Unity it is sizeDelta plus the parent's
            // size times (anchorMax - anchorMin), so stretched anchors give different sizes.
            get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, from the position and the rect.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // A null array, or one shorter than four, throws here. Unity logs an error and leaves
            // the array untouched.
            Vector3 p = position;
            Rect r = rect;
            corners[0] = new Vector3(p.x + r.x, p.y + r.y, p.z);
            corners[1] = new Vector3(p.x + r.x, p.y + r.y + r.height, p.z);
            corners[2] = new Vector3(p.x + r.x + r.width, p.y + r.y + r.height, p.z);
            corners[3] = new Vector3(p.x + r.x + r.width, p.y + r.y, p.z);
        }
    }
}
