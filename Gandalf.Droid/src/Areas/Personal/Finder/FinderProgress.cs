/*
 * Draws a label with a thin horizontal progress bar laid out directly below it. Progress changes
 * are animated: setting ProgressBarValue restarts one shared animator from the bar's current
 * progress to the new value, and each animation frame writes its value back into the bar. The
 * bar's scale is 0 to 10000, so 5000 fills it halfway. The label's content comes from a
 * LabelViewModel set as its data context, and ProgressBarColor tints one layer of the bar's
 * drawable.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common;

namespace Gandalf.Droid.Areas.Personal.Finder
{
	public class FinderProgress : ViewGroup
	{
		private LabelControl _title;
		private ProgressBar _progressBar;
		private GNColor _progressBarColor;
		private ValueAnimator _progressAnimation;
		private int _progressBarHeight;

		public FinderProgress(Context context) : base(context)
		{
			Initialize();
		}

		public FinderProgress(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Initialize();
		}

		public FinderProgress(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			Initialize();
		}

		private void Initialize()
		{
			// Converts 10 dp to pixels for the bar height; at a display density of 2.0 this gives
			// 20 px.
			_progressBarHeight = (int)TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 10, Context.Resources.DisplayMetrics);

			_title = new LabelControl(Context);
			_title.Text = "Left";
			_title.SetTextColor(Color.Black);
			AddView(_title);

			_progressBar = new ProgressBar(Context, null, 0, Resource.Style.AppTheme_FinderProgressBar);
			// Callers pass progress on this 0 to 10000 scale, not as a percentage.
			_progressBar.Max = 10000;
			AddView(_progressBar);

			// Starts with an empty 0 to 0 range; the real start and end values are supplied on
			// each ProgressBarValue assignment.
			_progressAnimation = ValueAnimator.OfFloat(0, 0);
			_progressAnimation.SetDuration(400);
			_progressAnimation.Update += UpdateProgressBarValue;
		}

		~FinderProgress()
		{
			if (_progressAnimation != null)
			{
				_progressAnimation.Update -= UpdateProgressBarValue;
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			var heightSize = MeasureSpec.GetSize(heightMeasureSpec);
			var widthSize = MeasureSpec.GetSize(widthMeasureSpec);

			// Both children may use up to the full size given to this view, while this view's own
			// size comes from the base measurement.
			_title.Measure(MeasureSpec.MakeMeasureSpec(widthSize, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(heightSize, MeasureSpecMode.AtMost));

			_progressBar.Measure(MeasureSpec.MakeMeasureSpec(widthSize, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(heightSize, MeasureSpecMode.AtMost));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			_title.Layout(0, 0, _title.MeasuredWidth, _title.MeasuredHeight);
			// The bar fills the full width beneath the title with a fixed height; with a 40 px
			// title and a 20 px bar it spans 40 to 60 px.
			_progressBar.Layout(0, _title.MeasuredHeight, Width, _title.MeasuredHeight + _progressBarHeight);
		}

		private void UpdateProgressBarValue(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
		{
			_progressBar.Progress = (int)e.Animation.AnimatedValue;
		}

		public LabelViewModel Title
		{
			get => _title.DataContext as LabelViewModel;
			set => _title.DataContext = value;
		}

		public GNColor ProgressBarColor
		{
			get => _progressBarColor;
			set
			{
				// Assigning the same color again does nothing, so the filter is not reapplied.
				if (value != _progressBarColor)
				{
					_progressBarColor = value;
					var layerDrawable = _progressBar.ProgressDrawable as LayerDrawable;
					// Only the layer with id finderProgressbar is tinted; if that layer is
					// missing, the color is stored but nothing is drawn differently.
					layerDrawable.FindDrawableByLayerId(Resource.Id.finderProgressbar)?.SetColorFilter(_progressBarColor.ToDroidColor(), PorterDuff.Mode.SrcAtop);
				}
			}
		}

		public int ProgressBarValue
		{
			get => _progressBar.Progress;
			set
			{
				// Cancelling first means a new target animates from wherever the bar currently
				// shows: if it is at 3000 while heading to 8000, setting 2000 animates from 3000
				// down to 2000.
				_progressAnimation.Cancel();

				_progressAnimation.SetFloatValues(_progressBar.Progress, value);
				_progressAnimation.Start();
			}
		}
	}
}
