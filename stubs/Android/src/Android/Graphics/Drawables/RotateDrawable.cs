// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.RotateDrawable, a drawable turned by its level.
namespace Android.Graphics.Drawables
{
    public class RotateDrawable : Drawable
    {
        public Drawable Drawable { get; set; }

        public float FromDegrees { get; set; }

        public float ToDegrees { get; set; } = 360f;

        public float PivotX { get; set; } = 0.5f;

        public float PivotY { get; set; } = 0.5f;

        public override int Opacity => -3;

        public override void Draw(Canvas canvas) => Drawable?.Draw(canvas);
    }
}
