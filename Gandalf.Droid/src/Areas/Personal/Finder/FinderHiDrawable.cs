/*
 * Renders a map marker bubble: a rounded rectangle with a small triangle under its centre, holding
 * a tinted icon above one line of text, drawn over a translucent shadow. Callers set the public
 * properties, then size a bitmap with PossibleWidth and PossibleHeight and call Draw on a canvas
 * over it. The three methods decode the icon and set the text paint's size and typeface in the
 * same way, so the measured size matches the layout Draw produces.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.Finder;
using MvvmCross.Binding.Droid.Views;
using Typeface = Android.Graphics.Typeface;

namespace Gandalf.Droid.Areas.Personal.Finder {
	public class FinderHiDrawable : Drawable {
		private Context _context;
		/// <summary>
		/// Pixel sizes converted from dp once in the constructor and truncated to int; at density 2
		/// the 5 dp values become 10 px.
		/// </summary>
		private readonly int TopBottomMargin;
		private readonly int LeftRightMargin;
		private readonly int TriangleRadius;
		private readonly int TriangleWidth;
		private readonly int BorderWidth;
		private readonly int ShadowRadius;
		private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<FinderHiDrawable>();

		private Paint paintBackground = new Paint();
		private Paint paintBackgroundBorder = new Paint();
		private Paint paintText = new Paint();
		private Paint paintIcon = new Paint();
		private Rect textRect = new Rect();

		/// <summary>
		/// Black at alpha 80 of 255, so the shadow stays translucent.
		/// </summary>
		private readonly Color ShadowColor = new Color(0, 0, 0, 80);

		public FinderHiDrawable(Context context) {
			_context = context;
			ShadowRadius = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, _context.Resources.DisplayMetrics);
			TopBottomMargin = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 5,
				_context.Resources.DisplayMetrics);
			LeftRightMargin = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 25,
				_context.Resources.DisplayMetrics);
			TriangleRadius = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 10,
				_context.Resources.DisplayMetrics);
			TriangleWidth = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 5,
				_context.Resources.DisplayMetrics);
			BorderWidth = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, 1,
				_context.Resources.DisplayMetrics);
			Initialize();
		}

		/// <summary>
		/// Draw overwrites the text size and both background colours from the properties, so these
		/// starting values only hold until then.
		/// </summary>
		private void Initialize() {
			paintText.Color = Color.White;
			paintText.TextSize = 50;

			paintBackground.SetStyle(Paint.Style.Fill);
			paintBackground.AntiAlias = true;
			paintBackground.Color = Color.White;

			// FillAndStroke spreads this path about half the stroke width past the plain fill
			// drawn over it, which leaves the visible border.
			paintBackgroundBorder.SetStyle(Paint.Style.FillAndStroke);
			paintBackgroundBorder.AntiAlias = true;
			paintBackgroundBorder.Color = Color.Gray;
			paintBackgroundBorder.StrokeWidth = BorderWidth;
		}

		/// <summary>
		/// Lays out against the canvas width, not the bounds: with width 300 and ShadowRadius 10,
		/// right is 290, a 40 px icon starts at 145 - 20 = 125 and 100 px text at 145 - 50 = 95.
		/// </summary>
		public override void Draw(Canvas canvas) {
			var bitmapIcon = BitmapFactory.DecodeResource(_context.Resources, this.IconResId);
			paintText.TextSize = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, TextFontStyle.Size,
				_context.Resources.DisplayMetrics);
			paintText.SetTypeface(TypefaceHelper.GetTypefaceFromString(TextFontStyle.FullName));
			paintText.GetTextBounds(Text, 0, Text.Length, textRect);

			int imagePosX = bitmapIcon.Width;
			int textPosX = textRect.Width();
			int right = canvas.Width - ShadowRadius;
			// Ascent is negative, so subtracting it adds the text height to the icon height.
			int bottom = (int)(bitmapIcon.Height - paintText.GetFontMetrics().Ascent) + TopBottomMargin * 2 + ShadowRadius;
			int left = right / 2 - imagePosX / 2;
			int textStart = right / 2 - textPosX / 2;
			float textYPosition = bitmapIcon.Height + TopBottomMargin + ShadowRadius - paintText.GetFontMetrics().Ascent;

			paintBackgroundBorder.Color = BorderColor;
			// Only the border path casts the shadow, and it is drawn before the fill, so the fill
			// covers its inner part.
			paintBackgroundBorder.SetShadowLayer(ShadowRadius, 0, ShadowYOffset, ShadowColor);
			var path = GetBackground(ShadowRadius, ShadowRadius, right, bottom);
			canvas.DrawPath(path, paintBackgroundBorder);

			paintBackground.Color = BackgroundColor;
			canvas.DrawPath(path, paintBackground);

			// SrcAtop paints IconTextColor over the icon's opaque pixels and keeps its alpha.
			paintIcon.SetColorFilter(new PorterDuffColorFilter(IconTextColor, Android.Graphics.PorterDuff.Mode.SrcAtop));
			canvas.DrawBitmap(bitmapIcon, left, TopBottomMargin + ShadowRadius, paintIcon);

			paintText.Color = IconTextColor;
			canvas.DrawText(Text, textStart, textYPosition, paintText);
		}

		/// <summary>
		/// One path of the rounded rectangle plus a triangle below bottom: with left 10 and right
		/// 290 the width is 280, so with TriangleWidth 10 the base spans x 140 to 160 and the tip
		/// is at x 150, TriangleRadius below bottom.
		/// </summary>
		private Path GetBackground(int left, int top, int right, int bottom) {
			var width = right - left;
			Path innerPath = new Path();
			innerPath.MoveTo(width / 2 - TriangleWidth + left, bottom);
			innerPath.LineTo(width / 2 + left, bottom + TriangleRadius);
			innerPath.LineTo(width / 2 + TriangleWidth + left, bottom);
			innerPath.Close();

			RectF rectF = new RectF(left, top, right, bottom);
			Path outerPath = new Path();
			outerPath.AddRoundRect(rectF, 6, 6, Path.Direction.Cw);
			outerPath.AddPath(innerPath);

			return outerPath;
		}

		/// <summary>
		/// The larger of icon and text width plus LeftRightMargin and ShadowRadius; if any step
		/// throws, such as on null Text or TextFontStyle, it logs and returns -1.
		/// </summary>
		public int PossibleWidth() {
			try {
				var bitmapIcon = BitmapFactory.DecodeResource(_context.Resources, this.IconResId);
				paintText.TextSize = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, TextFontStyle.Size,
					_context.Resources.DisplayMetrics);
				paintText.SetTypeface(TypefaceHelper.GetTypefaceFromString(TextFontStyle.FullName));
				paintText.GetTextBounds(Text, 0, Text.Length, textRect);

				var bitmapWith = bitmapIcon.Width;
				var textWith = textRect.Width();
				return (bitmapWith > textWith ? bitmapWith : textWith) + LeftRightMargin + ShadowRadius;
			}
			catch (Exception ex) {
				logger.Error(ex, "Exception was thrown in FinderHiDrawable");
			}

			return -1;
		}

		/// <summary>
		/// Adds TriangleRadius and two border widths to the bubble bottom used by Draw, so the
		/// triangle tip and stroke fit in the bitmap.
		/// </summary>
		public int PossibleHeight() {
			try {
				var bitmapIcon = BitmapFactory.DecodeResource(_context.Resources, this.IconResId);
				paintText.TextSize = (int) TypedValue.ApplyDimension(ComplexUnitType.Dip, TextFontStyle.Size,
					_context.Resources.DisplayMetrics);
				paintText.SetTypeface(TypefaceHelper.GetTypefaceFromString(TextFontStyle.FullName));
				paintText.GetTextBounds(Text, 0, Text.Length, textRect);

				return (int) (bitmapIcon.Height - paintText.GetFontMetrics().Ascent) + TopBottomMargin * 2 +
				       ShadowRadius + TriangleRadius + BorderWidth * 2;
			}
			catch (Exception ex) {
				logger.Error(ex, "Exception was thrown in FinderHiDrawable");
			}

			return -1;
		}

		public string Text { get; set; }

		public FontStyle TextFontStyle { get; set; }

		public int IconResId { get; set; }

		public Color IconTextColor { get; set; }

		public Color BorderColor { get; set; }

		public Color BackgroundColor { get; set; }

		public bool IsSelected { get; set; }

		/// <summary>
		/// When selected, the shadow is shifted up by the triangle's height.
		/// </summary>
		public int ShadowYOffset => IsSelected ? -TriangleRadius : 0;

		public override int Opacity => 1;

		public override void SetAlpha(int alpha) { }

		public override void SetColorFilter(ColorFilter colorFilter) { }
	}
}
