// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.Shapes.OvalShape, an oval.
namespace Android.Graphics.Drawables.Shapes
{
    public class OvalShape : RectShape
    {
        public override void Draw(Canvas canvas, Paint paint) => canvas.DrawOval(new RectF(0, 0, Width, Height), paint);
    }
}
