// Stand-in for Mono.Android (not served): Android.Text.TextPaint, a paint for text.
using Android.Graphics;

namespace Android.Text
{
    public class TextPaint : Paint
    {
        public TextPaint()
        {
        }

        /// <summary>
        /// Takes every setting of the other paint.
        /// </summary>
        public void Set(Paint src) => CopyFrom(src);
    }
}
