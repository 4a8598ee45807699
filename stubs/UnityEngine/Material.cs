// Stand-in for Unity's UnityEngine.Material: a bag of named shader properties (colours, floats, textures with scale/offset); no shader.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();

        // The renderer this material is the per-renderer instance of (Unity's renderer.material ownership).
        internal Renderer owner;

        /// <summary>A blank material: white, no texture (Unity makes materials from a shader; there are none here).</summary>
        public Material()
        {
            colors["_Color"] = Color.white;
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public Color GetColor(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            return textures.TryGetValue(name, out value) ? value : null;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector2 value;
            return textureScales.TryGetValue(name, out value) ? value : Vector2.one;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            textureScales[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 value;
            return textureOffsets.TryGetValue(name, out value) ? value : Vector2.zero;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            textureOffsets[name] = value;
        }

        void CopyFrom(Material source)
        {
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            textureScales = new Dictionary<string, Vector2>(source.textureScales);
            textureOffsets = new Dictionary<string, Vector2>(source.textureOffsets);
        }

        internal override Object Clone()
        {
            Material copy = (Material)base.Clone();
            copy.CopyFrom(this);
            copy.owner = null;
            return copy;
        }
    }
}
