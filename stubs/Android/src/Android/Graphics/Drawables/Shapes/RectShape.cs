// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.Shapes.RectShape, a rectangle.
namespace Android.Graphics.Drawables.Shapes
{
    public class RectShape : Shape
    {
        public override void Draw(Canvas canvas, Paint paint) => canvas.DrawRect(0, 0, Width, Height, paint);
    }
}
