// Stand-in for Unity's UnityEngine.WWW: file:// URLs only, read at once (isDone is true as soon as it is made).
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        readonly byte[] m_Bytes;
        readonly string m_Error;

        public WWW(string url)
        {
            m_Url = url;
            m_Bytes = new byte[0];
            const string scheme = "file://";
            if (url == null || !url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                m_Error = "Only file:// URLs can be loaded here: " + url;
                return;
            }
            string path = url.Substring(scheme.Length);
            if (!File.Exists(path))
                path = Uri.UnescapeDataString(path);
            try
            {
                m_Bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                if (!(e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException))
                    throw;
                m_Error = "Couldn't open file " + path + ": " + e.Message;
            }
        }

        public string url { get { return m_Url; } }
        public bool isDone { get { return true; } }

        /// <summary>Null on success, else the reason.</summary>
        public string error { get { return m_Error; } }

        public int bytesDownloaded { get { return m_Bytes.Length; } }

        /// <summary>A new texture decoded from the bytes (PNG/JPEG); null if the download failed or the bytes are not an image.</summary>
        public Texture2D texture
        {
            get
            {
                if (m_Error != null)
                    return null;
                Texture2D t = new Texture2D(2, 2);
                if (!t.LoadImage(m_Bytes))
                    return null;
                return t;
            }
        }

        public override bool keepWaiting { get { return !isDone; } }

        public void Dispose()
        {
        }
    }
}
