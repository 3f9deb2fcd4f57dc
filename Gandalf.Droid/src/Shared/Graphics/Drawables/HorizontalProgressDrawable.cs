/*
 * Draws a horizontal progress bar inside a rounded rectangle. It paints a background fill, then a
 * fill from the left that grows with ProgressValue, then a stroked rounded border, all clipped to
 * the rounded outline. The constructor converts a 1 dip border width and a 12 dip corner radius to
 * whole pixels once. Draw reads the three colour properties on every pass, but only setting
 * ProgressValue calls InvalidateSelf, so a colour change shows only at the next redraw from
 * another cause.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Shared.Graphics.Drawables
{
	public class HorizontalProgressDrawable : Drawable
	{
		readonly Paint paintProgress = new Paint();
		readonly Paint paintBorder = new Paint();

		readonly Context _context;
		GNColor _backgroundColor;
		GNColor _borderColor;
		GNColor _progressColor;

		double _progressValue;

		readonly int _borderWidth;
		readonly int _cornerRadius;

		public HorizontalProgressDrawable(Context context)
		{
			_context = context;
			_borderWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, _context.Resources.DisplayMetrics);
			_cornerRadius = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 12, _context.Resources.DisplayMetrics);

			paintBorder.AntiAlias = true;
			paintBorder.SetStyle(Paint.Style.Stroke);
			paintBorder.StrokeWidth = _borderWidth;
			paintBorder.Color = Android.Graphics.Color.Black;

			paintProgress.AntiAlias = true;
			paintProgress.SetStyle(Paint.Style.Fill);
			paintProgress.Color = Android.Graphics.Color.White;

			_progressValue = 0;
		}

		public override void Draw(Canvas canvas)
		{
			canvas.Save();
			// Shifts by half the border width so the stroke, which is centred on the outline,
			// keeps its left and top halves inside the bounds. The division is on ints, so a 3 px
			// border shifts by 1 px.
			canvas.Translate((float)(_borderWidth / 2), (float)(_borderWidth / 2));

			var totalRect = new RectF(Bounds.Left, Bounds.Top, Bounds.Right - _borderWidth, Bounds.Bottom - _borderWidth);

			var totalWindowPath = new Path();
			totalWindowPath.AddRoundRect(totalRect, _cornerRadius, _cornerRadius, Path.Direction.Cw);
			canvas.ClipPath(totalWindowPath);

			var rect = new RectF(Bounds.Left, Bounds.Top, Bounds.Right - _borderWidth, Bounds.Bottom);
			paintProgress.Color = BackgroundColor.ToDroidColor();
			canvas.DrawRect(rect, paintProgress);

			// ProgressValue acts as a fraction of the width measured from x = 0. For example, 0.5
			// with Bounds.Right 200 and a 2 px border puts the right edge at 99. Values above 1
			// are cut off by the clip path.
			var maxValue = (Bounds.Right - _borderWidth) * _progressValue;

			var progressRect = new RectF(Bounds.Left, Bounds.Top, (float)maxValue, Bounds.Bottom);
			paintProgress.Color = ProgressColor.ToDroidColor();
			canvas.DrawRect(progressRect, paintProgress);

			paintBorder.Color = BorderColor.ToDroidColor();
			canvas.DrawRoundRect(totalRect, _cornerRadius, _cornerRadius, paintBorder);

			canvas.Restore();
		}

		public double ProgressValue
		{
			get => _progressValue;

			set
			{
				_progressValue = value;
				InvalidateSelf();
			}
		}

		public GNColor BackgroundColor
		{
			get => _backgroundColor;

			set => _backgroundColor = value;
		}

		public GNColor BorderColor
		{
			get => _borderColor;

			set => _borderColor = value;
		}

		public GNColor ProgressColor
		{
			get => _progressColor;

			set => _progressColor = value;
		}
		public override void SetAlpha(int alpha)
		{
		}

		public override void SetColorFilter(ColorFilter colorFilter)
		{
		}

		public override int Opacity => 1;
	}
}
