/*
 * Sets a paint to fill with anti-aliasing and a stroke width equal to the given border height.
 */
using Android.Graphics;

namespace Gandalf.Droid.Shared.Factories
{
    public static class PaintFactory
    {
        public static void SetupBorderPaint(Paint borderPaint, int borderHeight)
        {
            borderPaint.SetStyle(Paint.Style.Fill);
            borderPaint.StrokeWidth = borderHeight;
            borderPaint.AntiAlias = true;
        }
    }
}
