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

        private int _intrinsicWidth = -1;
        private int _intrinsicHeight = -1;

        public override int IntrinsicWidth => _intrinsicWidth;

        public override int IntrinsicHeight => _intrinsicHeight;

        public void SetIntrinsicWidth(int width) => _intrinsicWidth = width;

        public void SetIntrinsicHeight(int height) => _intrinsicHeight = height;

        public override int Opacity => -3;

        /// <summary>
        /// Shape is never resized to Bounds here, as Android does on a bounds change.
        /// </summary>
        public override void Draw(Canvas canvas) => Shape?.Draw(canvas, Paint);
    }
}
