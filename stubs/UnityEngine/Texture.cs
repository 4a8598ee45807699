// Stand-in for Unity's UnityEngine.Texture, Texture2D, TextureWrapMode and TextureFormat: pixels kept in memory (rows bottom-up, as Unity), PNG/JPEG decoded by StbImageSharp, PNG encoded by StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;
        TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }

        public TextureWrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        TextureFormat m_Format;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0)
                throw new ArgumentException("Texture2D: width and height must not be negative");
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            pixels = new Color[width * height];
        }

        /// <summary>A texture of the given size filled with white (the blank placeholder for missing art).</summary>
        internal static Texture2D Blank(int width, int height)
        {
            Texture2D t = new Texture2D(width, height);
            for (int i = 0; i < t.pixels.Length; i++)
                t.pixels[i] = Color.white;
            return t;
        }

        /// <summary>All pixels, row by row from the bottom row up (a copy).</summary>
        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null)
                throw new ArgumentNullException("colors");
            if (colors.Length != pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        /// <summary>Replaces size and pixels with a decoded PNG or JPEG; false (texture unchanged) if it cannot be decoded.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length == 0)
                return false;
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null)
                return false;

            int w = image.Width, h = image.Height;
            Color[] decoded = new Color[w * h];
            byte[] d = image.Data;
            for (int row = 0; row < h; row++)
            {
                // The image's rows go top-down; Unity's go bottom-up.
                int src = row * w * 4;
                int dst = (h - 1 - row) * w;
                for (int x = 0; x < w; x++, src += 4)
                    decoded[dst + x] = new Color(d[src] / 255f, d[src + 1] / 255f, d[src + 2] / 255f, d[src + 3] / 255f);
            }
            m_Width = w;
            m_Height = h;
            m_Format = TextureFormat.RGBA32;
            pixels = decoded;
            return true;
        }

        /// <summary>The pixels as an RGBA PNG (its rows top-down).</summary>
        public byte[] EncodeToPNG()
        {
            byte[] data = new byte[m_Width * m_Height * 4];
            for (int row = 0; row < m_Height; row++)
                for (int x = 0; x < m_Width; x++)
                {
                    Color c = pixels[(m_Height - 1 - row) * m_Width + x];
                    int i = (row * m_Width + x) * 4;
                    data[i] = ToByte(c.r);
                    data[i + 1] = ToByte(c.g);
                    data[i + 2] = ToByte(c.b);
                    data[i + 3] = ToByte(c.a);
                }
            MemoryStream png = new MemoryStream();
            new ImageWriter().WritePng(data, m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }

        static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        }

        internal override Object Clone()
        {
            Texture2D copy = (Texture2D)base.Clone();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }
    }
}
