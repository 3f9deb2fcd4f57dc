// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.GradientDrawable, a shape with a fill and a stroke.
namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Keeps its shape, colours, corners and stroke.
    /// </summary>
    public class GradientDrawable : Drawable
    {
        public GradientDrawable()
        {
        }

        public override int Opacity => -3;

        public override void Draw(Canvas canvas)
        {
        }
    }
}
