/*
 * Looks up a color resource id through ContextCompat and wraps the packed int it returns in an
 * Android Color.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;

namespace Gandalf.Droid.Extensions
{
    public static class ContextCompatHelper
    {
        public static Color GetColorObject(this Context context, int colorId)
        {
            int rgbColor = ContextCompat.GetColor(context, colorId);
            return new Color(rgbColor);
        }
    }
}
