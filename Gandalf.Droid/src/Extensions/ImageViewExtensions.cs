/*
 * ImageView helpers that recolor the current image or start and stop its frame animation.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Gandalf.Helpers;

namespace Gandalf.Droid.Extensions
{
    public static class ImageViewExtensions
    {
        public static void TintImage(this ImageView imageView, Color color)
        {
            if (imageView == null)
                return;

            ExceptionHelper.CatchAll(() =>
            {
                // SrcIn keeps the image's own alpha outline and replaces every visible pixel with
                // the given color.
                imageView.SetColorFilter(color, PorterDuff.Mode.SrcIn);
            });
        }

        /// <summary>
        /// The view's Drawable must be an AnimationDrawable, or the cast throws; the same holds for
        /// StopAnimationDrawable.
        /// </summary>
        public static void StartAnimationDrawable(this ImageView imageView)
        {
            ((AnimationDrawable) imageView.Drawable).Start();
        }
        public static void StopAnimationDrawable(this ImageView imageView)
        {
            ((AnimationDrawable)imageView.Drawable).Stop();
        }
    }
}
