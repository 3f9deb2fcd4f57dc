// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.Shapes.Shape, an outline a shape drawable draws.
namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
        public float Width { get; private set; }

        public float Height { get; private set; }

        public void Resize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public abstract void Draw(Canvas canvas, Paint paint);
    }
}
