// Stand-in for Unity's value types and maths: vectors, rotation, colour and Mathf, with real maths.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float Distance(Vector3 a, Vector3 b) =>
            MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1, 1, 1);

        public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
        {
            float max = Math.Max(rgbColor.r, Math.Max(rgbColor.g, rgbColor.b));
            float delta = max - Math.Min(rgbColor.r, Math.Min(rgbColor.g, rgbColor.b));
            V = max;
            S = max > 0 ? delta / max : 0;
            float sector = delta == 0 ? 0
                : max == rgbColor.r ? (rgbColor.g - rgbColor.b) / delta
                : max == rgbColor.g ? 2 + (rgbColor.b - rgbColor.r) / delta
                : 4 + (rgbColor.r - rgbColor.g) / delta;
            H = Mathf.Repeat(sector / 6f, 1f);
        }

        /// <summary>
        /// hdr is ignored and no channel is clamped, whereas Unity clamps to 0..1 when hdr is
        /// false.
        /// </summary>
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            float Channel(int n)
            {
                float k = (n + H * 6f) % 6f;
                return V - V * S * Math.Max(0, Math.Min(k, Math.Min(4 - k, 1)));
            }
            return new Color(Channel(5), Channel(3), Channel(1));
        }
    }

    public static class ColorUtility
    {
        /// <summary>
        /// Reads "#RRGGBB".
        /// </summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Only #RRGGBB parses here; Unity also reads #RGB, #RGBA, #RRGGBBAA and colour names.
            if (htmlString is not { Length: 7 } || htmlString[0] != '#' ||
                !int.TryParse(htmlString.AsSpan(1), NumberStyles.AllowHexSpecifier, null, out int rgb))
                return false;
            color = new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;
    }
}
