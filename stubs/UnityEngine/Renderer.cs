// Stand-in for Unity's UnityEngine.Renderer and MeshRenderer: holds materials (renderer.material/materials hand out per-renderer copies, as Unity does); no drawing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>The first material as assigned (no copy).</summary>
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] copy = (Material[])m_Materials.Clone();
                if (copy.Length == 0)
                    copy = new Material[1];
                copy[0] = value;
                m_Materials = copy;
            }
        }

        /// <summary>The first material, copied for this renderer on first use (Unity's "(Instance)").</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                    return null;
                Instantiated(0);
                return m_Materials[0];
            }
            set { sharedMaterial = value; }
        }

        /// <summary>All materials, each copied for this renderer on first use; the array is a copy.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    Instantiated(i);
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The array is replaced, never changed in place: a copied renderer may share it until then.
        void Instantiated(int i)
        {
            Material m = m_Materials[i];
            if (m == null || m.owner == this)
                return;
            Material instance = (Material)Instantiate(m);
            instance.name = m.name + " (Instance)";
            instance.owner = this;
            Material[] copy = (Material[])m_Materials.Clone();
            copy[i] = instance;
            m_Materials = copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
