using Android.Graphics;
using Android.Graphics.Drawables;

namespace Gandalf.Droid.Shared.ViewControls.Thumb
{
    /// <summary>
    /// The track of a slider: a rounded line across the bounds, inset by half the thumb so it runs
    /// between the thumb centre's end positions, with a dot at each of Steps positions; the dot
    /// of DefaultStep is drawn larger.
    /// </summary>
    public class SliderBackgroundDrawable : Drawable
    {
        private readonly float _density;
        private readonly Paint _paint = new Paint(PaintFlags.AntiAlias);

        public SliderBackgroundDrawable(float density)
        {
            _density = density;
            _paint.SetStyle(Paint.Style.Fill);
        }

        public float ThumbSize { get; set; }

        public Color Color
        {
            get => _paint.Color;
            set => _paint.Color = value;
        }

        public int Steps { get; set; }

        public int DefaultStep { get; set; } = -1;

        // PixelFormat.TRANSLUCENT: the track leaves what lies around it visible.
        public override int Opacity => -3;

        public override void Draw(Canvas canvas)
        {
            var bounds = Bounds;
            var centerY = (bounds.Top + bounds.Bottom) / 2f;
            var left = bounds.Left + ThumbSize / 2f;
            var right = bounds.Right - ThumbSize / 2f;
            var lineHalf = 2f * _density;

            canvas.DrawRoundRect(new RectF(left, centerY - lineHalf, right, centerY + lineHalf), lineHalf, lineHalf, _paint);

            if (Steps < 2)
            {
                return;
            }

            var spacing = (right - left) / (Steps - 1);
            for (var i = 0; i < Steps; i++)
            {
                var radius = (i == DefaultStep ? 5f : 3f) * _density;
                canvas.DrawCircle(left + i * spacing, centerY, radius, _paint);
            }
        }

        public override void SetAlpha(int alpha)
        {
            _paint.Alpha = alpha;
            InvalidateSelf();
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
            _paint.SetColorFilter(colorFilter);
            InvalidateSelf();
        }
    }
}
