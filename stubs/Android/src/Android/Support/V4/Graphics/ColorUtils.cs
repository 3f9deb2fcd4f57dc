// Stand-in for the Android support library (not served): Android.Support.V4.Graphics.ColorUtils, colour sums.
using System;

namespace Android.Support.V4.Graphics
{
    public sealed class ColorUtils : Java.Lang.Object
    {
        /// <summary>
        /// The opaque colour of hue (degrees), saturation and lightness (0 to 1).
        /// </summary>
        public static int HSLToColor(float[] hsl)
        {
            float h = hsl[0], s = hsl[1], l = hsl[2];
            var c = (1f - Math.Abs(2 * l - 1f)) * s;
            var m = l - 0.5f * c;
            var x = c * (1f - Math.Abs(h / 60f % 2f - 1f));
            var sector = (int)h / 60;
            float r, g, b;
            switch (sector)
            {
                case 0: (r, g, b) = (c, x, 0f); break;
                case 1: (r, g, b) = (x, c, 0f); break;
                case 2: (r, g, b) = (0f, c, x); break;
                case 3: (r, g, b) = (0f, x, c); break;
                case 4: (r, g, b) = (x, 0f, c); break;
                default: (r, g, b) = (c, 0f, x); break;
            }

            int Channel(float v) => Math.Clamp((int)Math.Round((v + m) * 255f), 0, 255);
            return Android.Graphics.Color.Rgb(Channel(r), Channel(g), Channel(b));
        }
    }
}
