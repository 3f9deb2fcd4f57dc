// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.GradientDrawable, a shape with a fill and a stroke.
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    /// <summary>
    /// Keeps its shape, size, fill, corners and stroke.
    /// </summary>
    public class GradientDrawable : Drawable
    {
        private int _width = -1;
        private int _height = -1;

        public ShapeType Shape { get; private set; } = ShapeType.Rectangle;

        public int Color { get; private set; }

        public float CornerRadius { get; private set; }

        public int StrokeWidth { get; private set; }

        public int StrokeColor { get; private set; }

        public ColorStateList StrokeColors { get; private set; }

        public (float Width, float Gap) StrokeDash { get; private set; }

        public override int IntrinsicWidth => _width;

        public override int IntrinsicHeight => _height;

        public override int Opacity => -3;

        public void SetShape(ShapeType shape) => Shape = shape;

        public void SetSize(int width, int height)
        {
            _width = width;
            _height = height;
        }

        public void SetColor(int argb) => Color = argb;

        public void SetCornerRadius(float radius) => CornerRadius = radius;

        public void SetStroke(int width, int color) => SetStroke(width, color, 0, 0);

        public void SetStroke(int width, int color, float dashWidth, float dashGap)
        {
            StrokeWidth = width;
            StrokeColor = color;
            StrokeColors = null;
            StrokeDash = (dashWidth, dashGap);
        }

        public void SetStroke(int width, ColorStateList colorStateList)
        {
            // The dash from an earlier call is kept here, while Android resets the stroke to
            // solid.
            StrokeWidth = width;
            StrokeColors = colorStateList;
            StrokeColor = colorStateList.DefaultColor;
        }

        /// <summary>
        /// Strokes are not drawn and Ring draws as a rectangle here; Android draws the stroke
        /// around the fill and a ring for Ring.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            var fill = new Paint { Color = new Color(Color) };
            var rect = new RectF(Bounds);
            switch (Shape)
            {
                case ShapeType.Oval:
                    canvas.DrawOval(rect, fill);
                    break;
                case ShapeType.Line:
                    canvas.DrawLine(rect.Left, rect.CenterY(), rect.Right, rect.CenterY(), new Paint { Color = new Color(StrokeColor), StrokeWidth = StrokeWidth });
                    break;
                default:
                    canvas.DrawRoundRect(rect, CornerRadius, CornerRadius, fill);
                    break;
            }
        }
    }
}
