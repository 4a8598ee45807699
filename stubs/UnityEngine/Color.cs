// Stand-in for Unity's UnityEngine.Color and UnityEngine.ColorUtility (same maths as Unity's, incl. HSV conversions).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
        /// <summary>
        /// Only float times colour is defined here; Unity also has colour times float, colour times
        /// colour and colour minus colour, so code using those does not compile against this stub.
        /// </summary>
        public static Color operator *(float b, Color a) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
        public static Color operator /(Color a, float b) { return new Color(a.r / b, a.g / b, a.b / b, a.a / b); }

        public bool Equals(Color other) { return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a); }
        public override bool Equals(object other) { return other is Color && Equals((Color)other); }
        public override int GetHashCode() { return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }

        /// <summary>Unity's HSVToRGB(H, S, V): hdr, so V above 1 is not clamped; alpha 1.</summary>
        public static Color HSVToRGB(float H, float S, float V)
        {
            return HSVToRGB(H, S, V, true);
        }

        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            Color retval = white;
            if (S == 0f)
            {
                retval.r = V;
                retval.g = V;
                retval.b = V;
            }
            else if (V == 0f)
            {
                retval.r = 0f;
                retval.g = 0f;
                retval.b = 0f;
            }
            else
            {
                retval.r = 0f;
                retval.g = 0f;
                retval.b = 0f;
                float hToFloor = H * 6.0f;
                int temp = (int)Math.Floor(hToFloor);
                float t = hToFloor - temp;
                float var1 = V * (1 - S);
                float var2 = V * (1 - S * t);
                float var3 = V * (1 - S * (1 - t));
                switch (temp)
                {
                    case 0: retval.r = V; retval.g = var3; retval.b = var1; break;
                    case 1: retval.r = var2; retval.g = V; retval.b = var1; break;
                    case 2: retval.r = var1; retval.g = V; retval.b = var3; break;
                    case 3: retval.r = var1; retval.g = var2; retval.b = V; break;
                    case 4: retval.r = var3; retval.g = var1; retval.b = V; break;
                    case 5: retval.r = V; retval.g = var1; retval.b = var2; break;
                    case 6: retval.r = V; retval.g = var3; retval.b = var1; break;
                    case -1: retval.r = V; retval.g = var1; retval.b = var2; break;
                }
                if (!hdr)
                {
                    retval.r = Mathf.Clamp01(retval.r);
                    retval.g = Mathf.Clamp01(retval.g);
                    retval.b = Mathf.Clamp01(retval.b);
                }
            }
            return retval;
        }

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
                RGBToHSVHelper(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
            else if (rgbColor.g > rgbColor.r)
                RGBToHSVHelper(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
            else
                RGBToHSVHelper(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
        }

        static void RGBToHSVHelper(float offset, float dominantcolor, float colorone, float colortwo, out float H, out float S, out float V)
        {
            V = dominantcolor;
            if (V != 0f)
            {
                float small = colorone > colortwo ? colortwo : colorone;
                float diff = V - small;
                if (diff != 0f)
                {
                    S = diff / V;
                    H = offset + ((colorone - colortwo) / diff);
                }
                else
                {
                    S = 0f;
                    H = offset + (colorone - colortwo);
                }
                H /= 6f;
                if (H < 0f)
                    H += 1.0f;
            }
            else
            {
                S = 0f;
                H = 0f;
            }
        }
    }

    public static class ColorUtility
    {
        /// <summary>"RRGGBB" in upper-case hex, each channel rounded from 0..1 to 0..255.</summary>
        public static string ToHtmlStringRGB(Color color)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", ToByte(color.r), ToByte(color.g), ToByte(color.b));
        }

        static int ToByte(float c)
        {
            return Mathf.Clamp(Mathf.RoundToInt(c * 255f), 0, 255);
        }
    }
}
