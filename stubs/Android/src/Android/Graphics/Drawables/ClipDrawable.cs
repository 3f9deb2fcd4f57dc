// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.ClipDrawable, a drawable shown up to its level.
using Android.Views;

namespace Android.Graphics.Drawables
{
    public class ClipDrawable : Drawable
    {
        public ClipDrawable(Drawable drawable, GravityFlags gravity, ClipDrawableOrientation orientation)
        {
            Drawable = drawable;
            Gravity = gravity;
            Orientation = orientation;
        }

        public Drawable Drawable { get; }

        public GravityFlags Gravity { get; }

        public ClipDrawableOrientation Orientation { get; }

        public override int Opacity => -3;

        /// <summary>
        /// Draws the whole inner drawable at any level, unlike Android, which draws nothing at
        /// level 0 and otherwise clips it to its level.
        /// </summary>
        public override void Draw(Canvas canvas) => Drawable?.Draw(canvas);
    }
}
