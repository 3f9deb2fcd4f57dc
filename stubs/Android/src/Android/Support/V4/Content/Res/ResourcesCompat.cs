// Stand-in for the Android support library (not served): Android.Support.V4.Content.Res.ResourcesCompat, resource calls across API levels.
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content.Res
{
    public class ResourcesCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Resources res, int id, Resources.Theme theme) => res.GetDrawable(id, theme);
    }
}
