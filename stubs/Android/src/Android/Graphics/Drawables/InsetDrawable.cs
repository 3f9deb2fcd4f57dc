// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.InsetDrawable, a drawable drawn inside insets.

namespace Android.Graphics.Drawables
{
    public class InsetDrawable : Drawable
    {
        public override int Opacity => -3;

        public override void Draw(Canvas canvas)
        {
        }
    }
}
