// Stand-in for Unity's UnityEngine.Resources and UnityEngine.TextAsset: JSON text assets from Resources/ beside the running assembly; missing art comes back as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        string m_Text;

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text { get { return m_Text; } }

        public override string ToString()
        {
            return m_Text;
        }
    }

    public static class Resources
    {
        // Unity hands out the same asset object for the same path; reset with the other static state.
        static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>Folder holding the JSON resources: Resources/ beside the running assembly.</summary>
        public static string Folder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = systemTypeInstance.FullName + ":" + path;
            Object cached;
            if (loaded.TryGetValue(key, out cached) && cached != null)
                return cached;

            Object asset = Create(path, systemTypeInstance);
            if (asset != null)
                loaded[key] = asset;
            return asset;
        }

        static Object Create(string path, Type type)
        {
            string assetName = Path.GetFileName(path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = Path.Combine(Folder, path + ".json");
                if (!File.Exists(file))
                    return null;
                TextAsset text = new TextAsset(File.ReadAllText(file));
                text.name = assetName;
                return text;
            }

            // Art the project does not ship: a blank placeholder of the asked type.
            Object placeholder = null;
            if (type == typeof(Material))
                placeholder = new Material();
            else if (type == typeof(Texture2D) || type == typeof(Texture))
                placeholder = Texture2D.Blank(4, 4);
            else if (type == typeof(Sprite))
            {
                Texture2D tex = Texture2D.Blank(4, 4);
                tex.name = assetName;
                placeholder = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(AudioClip))
                placeholder = AudioClip.Create(assetName, 1f);
            if (placeholder != null)
                placeholder.name = assetName;
            return placeholder;
        }
    }
}
