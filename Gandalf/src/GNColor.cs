/*
 * Value type for an 8-bit RGBA color, with helpers for hex parsing and formatting, alpha scaling,
 * mixing and ARGB packing. An IsEmpty flag, set only by Empty, marks a no-color value; equality
 * and hashing include that flag, so Empty differs from default(GNColor) even though both have zero
 * channels.
 */
using System;

namespace Gandalf
{
    public struct GNColor
    {
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
        public byte Alpha { get; set; }
        public bool IsEmpty { get; private set; }
        public static GNColor Empty { get { return new GNColor { Red = 0, Green = 0, Blue = 0, Alpha = 0, IsEmpty = true }; } }
        /// <summary>
        /// Only Red and Alpha are set, so green and blue stay 0.
        /// </summary>
        public static readonly GNColor RedColor = new GNColor(){Red = 255, Alpha = 255};
        public static readonly GNColor WhiteColor = new GNColor() {Red = 255, Green = 255, Blue = 255, Alpha = 255};

        public GNColor DefaultDisabledColor()
        {
            // Keeps RGB and scales alpha to 70 percent with truncation: 255 gives 178.
            return new GNColor { Alpha = (byte)(this.Alpha * .7), Red = this.Red, Green = this.Green, Blue = this.Blue };
        }

        public static GNColor FromWhiteAlpha(float white, float alpha = 1.0f)
        {
            // Scales 0 to 1 inputs to bytes; white 0.5 gives 127 on each channel after truncation.
            return new GNColor { Alpha = (byte)(alpha * 255f), Red = (byte)(white * 255f), Green = (byte)(white * 255f), Blue = (byte)(white * 255f) };
        }

        public GNColor WithAlpha(float alpha)
        {
            // Multiplies the existing alpha rather than replacing it: alpha 200 with 0.5 gives
            // 100.
            return new GNColor { Alpha = (byte)(this.Alpha * alpha), Red = this.Red, Green = this.Green, Blue = this.Blue };
        }

        public GNColor Mix(GNColor color, float factor)
        {
            // Linear blend of RGB toward color by factor that keeps this alpha: red 200 mixed with
            // red 100 at 0.25 gives 175.
            float f2 = 1.0f - factor;
            return new GNColor { Red = (byte)(this.Red * f2 + color.Red * factor), Green = (byte)(this.Green * f2 + color.Green * factor), Blue = (byte)(this.Blue * f2 + color.Blue * factor), Alpha = this.Alpha };
        }

        public string ToHex()
        {
			return String.Format ("{0:X2}{1:X2}{2:X2}{3:X2}", Red, Green, Blue, Alpha);
        }

        public int ToRGB()
        {
            // Packs alpha, red, green and blue from the high byte to the low one, so any alpha of
            // 128 or more makes the int negative.
            return Alpha << 24 | Red << 16 | Green << 8 | Blue;
        }

		public static GNColor FromHex (string hex)
		{
			if (hex.StartsWith ("#"))
				hex = hex.Substring (1, hex.Length - 1);

			if (hex.Length != 6 && hex.Length != 8)
				throw new ArgumentException ("The hex values must be supplied using 2 charcters for each color channel (6 characters, or 8 characters, if the alpha channel value is also included). You may prefix the string with a # sign.");

			byte r, g, b, a;
            // An 8-character string is read alpha first, so the color channels start at index 2:
            // "#80FF0000" gives alpha 128 and red 255.
            int offset = (hex.Length == 8) ? 2 : 0;

			r = ParseChannel (hex.Substring (offset + 0, 2));
			g = ParseChannel (hex.Substring (offset + 2, 2));
			b = ParseChannel (hex.Substring (offset + 4, 2));
			a = hex.Length > 6 ? ParseChannel (hex.Substring(0,2)) : (byte)255;

			return new GNColor { Alpha = a, Blue = b, Green = g, Red = r };
		}

		private static byte ParseChannel(string value)
		{
			return Convert.ToByte(value, 16);
		}

        #region Equality

        public bool Equals(GNColor other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            if (obj is GNColor)
            {
                GNColor gnCol = (GNColor)obj;
                return this == gnCol;
            }
            else
                return false;
        }

        public static bool operator ==(GNColor x, GNColor y)
        {
            return (x.IsEmpty == y.IsEmpty) &&
                    (x.Alpha == y.Alpha) &&
                    (x.Blue == y.Blue) &&
                    (x.Green == y.Green) &&
                    (x.Red == y.Red);
        }

        public static bool operator !=(GNColor x, GNColor y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            return new { IsEmpty, Alpha, Blue, Green, Red }.GetHashCode();

        }

        #endregion
    }
}
