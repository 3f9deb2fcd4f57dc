// Stand-in for Mono.Android (not served): Android.Graphics.PointF, a point in fractional pixels.
namespace Android.Graphics
{
    public class PointF : Java.Lang.Object
    {
        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public void Set(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
