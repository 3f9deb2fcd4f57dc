/*
 * Converts GNColor values into Android Color structs or packed ARGB integers.
 */
using Android.Graphics;

namespace Gandalf.Droid.Extensions
{
    public static class ColorExtension
    {
        public static Color ToDroidColor(this GNColor color, float alpha = 1f)
        {
            // The stored alpha is scaled by the alpha argument; for example, 200 with alpha 0.5
            // gives 100.
            return new Color(color.Red, color.Green, color.Blue, (byte) (color.Alpha * alpha));
        }

        public static int ToDroidIntColor(this GNColor color)
        {
            return (color.Alpha << 24) | (color.Red << 16) | (color.Green << 8) | (color.Blue);
        }
    }
}
