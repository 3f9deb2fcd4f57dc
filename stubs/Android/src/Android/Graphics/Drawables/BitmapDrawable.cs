// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.BitmapDrawable, a bitmap to draw.
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;

        /// <summary>
        /// Always translucent here; Android reports opaque for an alpha-free bitmap that fills its
        /// bounds.
        /// </summary>
        public override int Opacity => -3;

        public override void Draw(Canvas canvas)
        {
            if (Bitmap != null)
            {
                canvas.DrawBitmap(Bitmap, null, Bounds, null);
            }
        }
    }
}
