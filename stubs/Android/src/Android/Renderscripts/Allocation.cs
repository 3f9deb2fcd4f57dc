// Stand-in for Mono.Android (not served): Android.Renderscripts.Allocation, memory a kernel reads or writes.
using Android.Graphics;

namespace Android.Renderscripts
{
    public class Allocation : Java.Lang.Object
    {
        private Allocation(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public static Allocation CreateFromBitmap(RenderScript rs, Bitmap b) => new Allocation(b);

        /// <summary>
        /// The host keeps no pixels, so there is nothing to copy.
        /// </summary>
        public void CopyTo(Bitmap b)
        {
        }
    }
}
