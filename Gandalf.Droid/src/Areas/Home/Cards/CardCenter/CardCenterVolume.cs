/*
 * Resizes this TextView's font after each layout so the sample text "13" fits inside its measured
 * frame. Initialize sets a fixed typeface, a 120sp starting size and a pixel cap. OnLayout then
 * steps a separate test paint down from that cap until the text fits.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using System;
using Rect = Android.Graphics.Rect;

namespace Gandalf.Droid.Areas.Home.Cards.CardCenter
{
	public class CardCenterVolume : TextView
	{
		private int fontLimit;
		private readonly TextPaint testPaint = new TextPaint();
		private readonly Rect bounds = new Rect();
		private const string TestString = "13";

		public CardCenterVolume(Context context) : base(context)
		{
			Initialize();
		}
		public CardCenterVolume(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}
		public CardCenterVolume(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			Text = TestString;
			Typeface = SharedThemeManager.DarkTheme.FontStyles.CardTitle1Active.GetTypeface();
			// The copy is taken after the typeface is set, so test measurements use the real font
			// without changing what is drawn.
			testPaint.Set(Paint);
			SetTextSize(Android.Util.ComplexUnitType.Sp, 120);
			Gravity = GravityFlags.Center;
			SetSingleLine(true);
			SetIncludeFontPadding(false);
			fontLimit = Context.GetPxValue(120);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			base.OnLayout(changed, left, top, right, bottom);
			AdjustFontSizeBasedOnFrame();
		}

		private void AdjustFontSizeBasedOnFrame()
		{
			var textSizeFraction = 0f;

			do
			{
				// The loop starts at the smaller of the cap and the measured height and drops 2px
				// per pass. For example, with a cap of 300 and a height of 200 it tries 200, 198
				// and so on. The first try always fails, because a size equal to the height does
				// not count as fitting.
				var newTextSize = Math.Min(fontLimit, MeasuredHeight) - textSizeFraction;

				// Sizes below 10 are never tried, so testPaint keeps the last size that was
				// attempted.
				if (newTextSize < 10)
				{
					break;
				}

				testPaint.TextSize = newTextSize;
				testPaint.GetTextBounds(TestString, 0, TestString.Length, bounds);
				textSizeFraction += 2;
			}
			while (testPaint.TextSize >= MeasuredHeight || bounds.Width() >= MeasuredWidth);

			// The size is only set when it differs, so re-applying an equal size is skipped.
			if (Math.Abs(TextSize - testPaint.TextSize) > Single.Epsilon)
				SetTextSize(Android.Util.ComplexUnitType.Px, testPaint.TextSize);

			ClipToOutline = false;
		}
	}
}
