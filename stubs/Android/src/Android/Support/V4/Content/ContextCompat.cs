// Stand-in for the Android support library (not served): Android.Support.V4.Content.ContextCompat, context calls across API levels.
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Context context, int id) => context.GetDrawable(id);

        public static int GetColor(Context context, int id) => context.Resources.GetColor(id, context.Theme);

        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}
