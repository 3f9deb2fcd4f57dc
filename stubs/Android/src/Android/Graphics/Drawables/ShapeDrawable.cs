// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.ShapeDrawable, a shape drawn with a paint.
using Android.Graphics.Drawables.Shapes;

namespace Android.Graphics.Drawables
{
    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable()
        {
        }

        public ShapeDrawable(Shape s)
        {
            Shape = s;
        }

        public Shape Shape { get; set; }

        public Paint Paint { get; } = new Paint();

        public override int Opacity => -3;

        public override void Draw(Canvas canvas) => Shape?.Draw(canvas, Paint);
    }
}
