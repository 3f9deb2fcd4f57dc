// Stand-in for Mono.Android (not served): Android.Graphics.BitmapFactory, bitmaps from resources.
using System.Threading.Tasks;
using Android.Content.Res;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        /// <summary>
        /// The image comes from the resource's drawable (which the host's resources look up).
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            var drawable = res.GetDrawable(id, null);
            return drawable is Drawables.BitmapDrawable bitmap ? bitmap.Bitmap : Bitmap.CreateBitmap(System.Math.Max(1, drawable.IntrinsicWidth), System.Math.Max(1, drawable.IntrinsicHeight), Bitmap.Config.Argb8888);
        }

        public static Task<Bitmap> DecodeResourceAsync(Resources res, int id) => Task.Run(() => DecodeResource(res, id));
    }
}
