// Stand-in for Mono.Android (not served): Android.Text.TextPaint, a paint for text.

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
    }
}
