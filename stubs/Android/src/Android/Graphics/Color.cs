// Stand-in for Mono.Android (not served): Android.Graphics.Color, a colour as alpha, red, green and blue.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(int r, int g, int b) : this((byte)r, (byte)g, (byte)b, (byte)255)
        {
        }

        public Color(int r, int g, int b, int a) : this((byte)r, (byte)g, (byte)b, (byte)a)
        {
        }

        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color AliceBlue => new Color(unchecked((int)0xFFF0F8FF));

        /// <summary>
        /// Hue in degrees, saturation and brightness (lightness) from 0 to 1, as HSL.
        /// </summary>
        public float GetHue()
        {
            float r = R / 255f, g = G / 255f, b = B / 255f;
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            if (max == min)
            {
                return 0f;
            }

            var delta = max - min;
            var hue = max == r ? (g - b) / delta : max == g ? 2f + (b - r) / delta : 4f + (r - g) / delta;
            hue *= 60f;
            return hue < 0f ? hue + 360f : hue;
        }

        public float GetSaturation()
        {
            float r = R / 255f, g = G / 255f, b = B / 255f;
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            if (max == min)
            {
                return 0f;
            }

            var lightness = (max + min) / 2f;
            return lightness <= 0.5f ? (max - min) / (max + min) : (max - min) / (2f - max - min);
        }

        public float GetBrightness()
        {
            float r = R / 255f, g = G / 255f, b = B / 255f;
            return (Math.Max(r, Math.Max(g, b)) + Math.Min(r, Math.Min(g, b))) / 2f;
        }

        public static Color Transparent => new Color(0);

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Red => new Color(unchecked((int)0xFFFF0000));

        public static Color Green => new Color(unchecked((int)0xFF00FF00));

        public static Color Blue => new Color(unchecked((int)0xFF0000FF));

        public static Color Gray => new Color(unchecked((int)0xFF888888));

        public static Color DarkGray => new Color(unchecked((int)0xFF444444));

        public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));

        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);

        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;

        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;

        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;

        public static int GetBlueComponent(int color) => color & 0xFF;

        /// <summary>
        /// Reads #RRGGBB or #AARRGGBB; anything else throws, as on Android.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            // Colour names such as red or blue throw here, unlike Android, whose parser also takes
            // a set of such names.
            if (colorString == null || colorString.Length < 1 || colorString[0] != '#' || (colorString.Length != 7 && colorString.Length != 9)
                || !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new ArgumentException("Unknown color");
            }

            return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
        }

        public bool Equals(Color other) => ToArgb() == other.ToArgb();

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => ToArgb();

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public static implicit operator int(Color color) => color.ToArgb();

        public override string ToString() => $"Color [A={A}, R={R}, G={G}, B={B}]";
    }
}
