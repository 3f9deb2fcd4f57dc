// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.DrawableContainer, a drawable that shows one of its children.

namespace Android.Graphics.Drawables
{
    public abstract class DrawableContainer : Drawable
    {
        public override int Opacity => -3;

        public override void Draw(Canvas canvas)
        {
        }
    }
}
