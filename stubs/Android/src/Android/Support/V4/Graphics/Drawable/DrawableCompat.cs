// Stand-in for the Android support library (not served): Android.Support.V4.Graphics.Drawable.DrawableCompat, tinting drawables across API levels.
using Android.Content.Res;
using Android.Graphics;

namespace Android.Support.V4.Graphics.Drawable
{
    using Drawable = Android.Graphics.Drawables.Drawable;

    public class DrawableCompat : Java.Lang.Object
    {
        /// <summary>
        /// The platform's drawables take tints themselves, so the drawable is its own wrapper.
        /// </summary>
        public static Drawable Wrap(Drawable drawable) => drawable;

        public static void SetTint(Drawable drawable, int tint) => drawable.SetTintList(ColorStateList.ValueOf(new Color(tint)));

        public static void SetTintList(Drawable drawable, ColorStateList tint) => drawable.SetTintList(tint);

        public static void SetTintMode(Drawable drawable, PorterDuff.Mode mode) => drawable.TintMode = mode;
    }
}
