/*
 * Converts GNColor to Android Color; an alpha above 0 replaces the color's own alpha, while 0 or
 * the default -1 keeps it.
 */
using Android.Graphics;

namespace Gandalf.Droid.Shared.Extensions
{
    public static class ColorExtensions
    {
        public static Color ToAndroidColor(this GNColor color, int alpha = -1)
        {
            return new Color(color.Red, color.Green, color.Blue, alpha > 0 ? alpha : color.Alpha);
        }
    }
}
