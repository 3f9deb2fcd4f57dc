// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.RotateDrawable, a drawable turned by its level.
namespace Android.Graphics.Drawables
{
    public class RotateDrawable : Drawable
    {
        public Drawable Drawable { get; set; }

        public override int Opacity => -3;

        public override void Draw(Canvas canvas) => Drawable?.Draw(canvas);
    }
}
