// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.InsetDrawable, a drawable drawn inside insets.
namespace Android.Graphics.Drawables
{
    public class InsetDrawable : Drawable
    {
        public InsetDrawable(Drawable drawable, int insetLeft, int insetTop, int insetRight, int insetBottom)
        {
            Drawable = drawable;
            Insets = new Rect(insetLeft, insetTop, insetRight, insetBottom);
        }

        public Drawable Drawable { get; }

        public Rect Insets { get; }

        public override int IntrinsicWidth => Drawable.IntrinsicWidth < 0 ? -1 : Drawable.IntrinsicWidth + Insets.Left + Insets.Right;

        public override int IntrinsicHeight => Drawable.IntrinsicHeight < 0 ? -1 : Drawable.IntrinsicHeight + Insets.Top + Insets.Bottom;

        /// <summary>
        /// Fixed here; Android takes the inner drawable's opacity, turned translucent by non-zero
        /// insets.
        /// </summary>
        public override int Opacity => -3;

        protected override void OnBoundsChange(Rect bounds) =>
            Drawable.SetBounds(bounds.Left + Insets.Left, bounds.Top + Insets.Top, bounds.Right - Insets.Right, bounds.Bottom - Insets.Bottom);

        public override void Draw(Canvas canvas) => Drawable.Draw(canvas);
    }
}
