/*
 * Strokes a rounded rectangle over the drawable's bounds, without fill. Border width and colour
 * live directly on the paint, while the corner radius is a plain property read at draw time.
 */
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Gandalf.Droid.Shared.Graphics.Drawables
{
	public class RoundBorderDrawable : Drawable
	{
		readonly Paint BorderPaint = new Paint();
		readonly RectF BorderRect = new RectF();

		public RoundBorderDrawable()
		{
			BorderPaint.SetStyle(Paint.Style.Stroke);
			BorderPaint.AntiAlias = true;
		}

		public override void Draw(Canvas canvas)
		{
			// Copies Bounds into one reused RectF on each draw. The stroke is centred on this
			// outline, so half the border width falls outside the bounds.
			BorderRect.Left = Bounds.Left;
			BorderRect.Top = Bounds.Top;
			BorderRect.Right = Bounds.Right;
			BorderRect.Bottom = Bounds.Bottom;

			canvas.DrawRoundRect(BorderRect, this.CornerRadius, this.CornerRadius, this.BorderPaint);
		}

		public float BorderWidth
		{
			get => BorderPaint.StrokeWidth;
			set => BorderPaint.StrokeWidth = value;
		}

		public Color BorderColor
		{
			get => BorderPaint.Color;
			set => BorderPaint.Color = value;
		}

		public float CornerRadius { get; set; }

		public override int Opacity => 1;
		
		public override void SetAlpha(int alpha)
		{
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
		}
	}
}
