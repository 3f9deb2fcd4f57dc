/*
 * Tints images, drawables and bitmaps, with Multiply as the blend mode for every tint applied
 * here. Drawables are wrapped with DrawableCompat so the tint also works on older platform
 * versions, and the bitmap path draws a decoded resource onto a new bitmap through a color filter.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Graphics.Drawable;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.Helpers;

namespace Gandalf.Droid.Utils
{
    public static class TintHelper
    {
        private static PorterDuff.Mode TintMode = PorterDuff.Mode.Multiply;

        public static void TintImage(ImageView Imv, bool Selected)
        {
            if (Imv != null)
            {
                // Selected is set before the tinted drawable goes in, so the state list, built
                // from the light theme's Brand and Background3 colors, picks its color from the
                // view's current state.
                Imv.Selected = Selected;

                var Tint =
                    ColorStateListFactory.CreateSelectedList(SharedThemeManager.LightTheme.Brand, SharedThemeManager.LightTheme.Background3);
                
                var Drawable = DrawableCompat.Wrap(Imv.Drawable);

                DrawableCompat.SetTintList(Drawable, Tint);

                Imv.SetImageDrawable(Drawable);
            }
        }

        public static void TintImageDrawableWithStates(this ImageView imageView, ColorStateList colorStateList)
        {
            if (imageView != null)
                imageView.SetImageDrawable(TintDrawable(imageView.Drawable, colorStateList));
        }

        public static Bitmap TintBitMapFromDrawableRes(Android.Content.Res.Resources resources, int resDrawableId, GNColor color)
        {
            var bitmap = BitmapFactory.DecodeResource(resources, resDrawableId);
            // Blank bitmap of the same size and config; drawing the source through the Multiply
            // filter multiplies each channel by the color, so white pixels take the color and
            // black ones stay black.
            var tintedBitmap = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, bitmap.GetConfig());
            var paint = new Paint();
            paint.SetColorFilter(new PorterDuffColorFilter(color.ToDroidColor(), TintMode));
            var canvas = new Canvas(tintedBitmap);
            canvas.DrawBitmap(bitmap, 0, 0, paint);
            return tintedBitmap;
        }

        /// <summary>
        /// Wrap and set appropriate properties of drawable and return wrapped drawable
        /// </summary>
        public static Drawable TintDrawable(this Drawable drawable, Color color)
        {
            Drawable tintableDrawable = null;
            // tintableDrawable stays null unless the lambda runs up to the Wrap assignment.
            ExceptionHelper.CatchAll(() =>
            {
                tintableDrawable = DrawableCompat.Wrap(drawable);
                DrawableCompat.SetTint(tintableDrawable, color);
                DrawableCompat.SetTintMode(tintableDrawable, TintMode);
            });
            return tintableDrawable;
        }

        /// <summary>
        /// Wrap and set appropriate properties of drawable and return wrapped drawable
        /// </summary>
        public static Drawable TintDrawable(this Drawable drawable, ColorStateList colorStateList)
        {
            // Mutate gives the wrapped drawable its own state, so the tint list does not spread to
            // other drawables loaded from the same resource.
            var tintableDrawable = DrawableCompat.Wrap(drawable).Mutate();
            DrawableCompat.SetTintList(tintableDrawable, colorStateList);
            DrawableCompat.SetTintMode(tintableDrawable, TintMode);
            return tintableDrawable;
        }
    }
}
