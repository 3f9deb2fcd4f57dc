/*
 * Draws a row of wizard step icons side by side inside a rounded clip, with a progress bar painted
 * over them. The bound step collection rebuilds one image child per step when the collection is
 * replaced or raises a change. The bound current step drives an int animator that moves the bar's
 * right edge to that step's right edge. The animator writes a shared field that the draw pass
 * reads, and each layout restarts the animation so the bar follows repositioned children.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common;
using MvvmCross.Platform.WeakSubscription;

namespace Gandalf.Droid.Shared.ViewControls
{
	[Register("gandalf/droid/shared/viewcontrols/WizardStatusControl")]
	public class WizardStatusControl : ViewGroupBase<WizardStatusControl, WizardStatusViewModel>
	{
		/// <summary>
		/// This is the horizontal gap between icons, the value GetPxValue returns for 8.
		/// </summary>
		private readonly int ElementSpace;
		private readonly Paint ProgressPaint = new Paint();
		private readonly RectF ProgressBar = new RectF();
		protected readonly Path RoundedPath = new Path();
		protected readonly RectF RoundedRect = new RectF();
		private ValueAnimator _progressAnimation;

		public WizardStatusControl(Context context)
			: base(context)
		{
			ElementSpace = Context.GetPxValue(8);

			ProgressPaint.AntiAlias = true;
			ProgressPaint.SetStyle(Paint.Style.Fill);

			_progressAnimation = ValueAnimator.OfInt();
			_progressAnimation.Update += UpdateProgressBarValue;
		}

		~WizardStatusControl()
		{
			if (_progressAnimation != null)
			{
				_progressAnimation.Update -= UpdateProgressBarValue;
			}
		}

		protected override void OnPrepareControl(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<WizardStatusControl, WizardStatusViewModel> set)
		{
			set.Bind(ProgressPaint).For(ctrl => ctrl.Color).To(vm => vm.ProgressBarColor);
			set.Bind(this).For(ctrl => ctrl.ShowProgressBar).To(vm => vm.ShowProgressBar);
			set.Bind(this).For(ctrl => ctrl.CurrentStep).To(vm => vm.CurrentStep);
			set.Bind(this).For("Visible").To(vm => vm.ShowView);
			set.Bind(this).For(ctrl => ctrl.StepList).To(vm => vm.Steps);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var height = MeasureSpec.GetSize(heightMeasureSpec);
			var width = MeasureSpec.GetSize(widthMeasureSpec);

			var newHeight = 0;
			var newWidth = 0;

			for (var i = 0; i < ChildCount; ++i)
			{
				var child = GetChildAt(i);
				child.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost),
				                 MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));
				// The height comes from the last child measured, and the widths are summed. One
				// gap is added between each pair, so three 40-pixel icons with a 16-pixel gap give
				// 3*40 + 2*16 = 152.
				newHeight = child.MeasuredHeight;
				newWidth += child.MeasuredWidth;
			}
			SetMeasuredDimension(newWidth + (ChildCount - 1) * ElementSpace, newHeight);
		}


		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			for (var i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);

				var left = 0;
				var top = child.MeasuredHeight;

				// Each slot is computed from this child's own width as if every child had the same
				// width. With 40-pixel icons and a 16-pixel gap, index 2 spans 112 to 152.
				var pos = i * child.MeasuredWidth + ElementSpace * i;
				var right = (i * child.MeasuredWidth) + child.MeasuredWidth + (ElementSpace * (i));

				child.Layout(pos, left, right, top);
			}

			AnimateProgressBar();
		}

		private void AnimateProgressBar()
		{
			if ((ChildCount == 0) || !ShowProgressBar) { return; }

			// When there is no current step, the bar animates back from its present edge to 0.
			if (!_currentStep.HasValue)
			{
				_progressAnimation.Cancel();
				_progressAnimation.SetIntValues(_progressRight, 0);
				_progressAnimation.Start();
				return;
			}

			// An index past the last child gives null, and the bar is then left where it is.
			var currentStepView = GetChildAt(_currentStep.Value);

			if (currentStepView == null) { return; }

			// Cancelling first lets each new target start from the bar's present edge instead of
			// finishing the previous run.
			_progressAnimation.Cancel();
			_progressAnimation.SetIntValues(_progressRight, currentStepView.Right);
			_progressAnimation.Start();
		}

		private void UpdateCurrentStepIcon()
		{
			var step = ViewModel.Steps[CurrentStep.Value];
			var control = GetChildAt(CurrentStep.Value) as ImageControl;

			control.SetScaleType(ImageView.ScaleType.CenterInside);
			control.DataContext = step.Icon;
		}

		private void UpdateProgressBarValue(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
		{
			_progressRight = (int)e.Animation.AnimatedValue;
			// Each animation frame only stores the edge and asks for a redraw. DrawProgressBar
			// reads the stored edge during DispatchDraw.
			PostInvalidate();
		}

		protected override void DispatchDraw(Canvas canvas)
		{
			var savedState = canvas.Save();
			if (ChildCount > 0)
			{
				var firstView = GetChildAt(0);
				var lastView = GetChildAt(ChildCount - 1);

				RoundedPath.Reset();
				// The clip runs from the first child's left edge to the last child's right edge
				// over the first child's height. The first child's measured height and width are
				// used as corner radii.
				RoundedRect.Set(firstView.Left, firstView.Top, lastView.Right, firstView.Bottom);
				RoundedPath.AddRoundRect(RoundedRect, firstView.MeasuredHeight, firstView.MeasuredWidth, Path.Direction.Cw);
				RoundedPath.Close();
				canvas.ClipPath(RoundedPath);
			}

			base.DispatchDraw(canvas);
			// The bar is drawn after the children, so it paints over the icons while staying
			// inside the rounded clip.
			DrawProgressBar(canvas);
			canvas.RestoreToCount(savedState);
		}

		private void DrawProgressBar(Canvas canvas)
		{
			if ((ChildCount == 0) || !ShowProgressBar) { return; }

			var firstView = GetChildAt(0);

			ProgressBar.Left = 0;
			ProgressBar.Top = firstView.Top;
			ProgressBar.Right = _progressRight;
			ProgressBar.Bottom = firstView.Bottom;

			// It uses the same corner radii as the clip, so the ends of the bar follow the rounded
			// outline.
			canvas.DrawRoundRect(ProgressBar, firstView.MeasuredHeight, firstView.MeasuredWidth, ProgressPaint);
		}

		private void BindStepList()
		{
			RemoveSteps();

			if (StepList == null) { return; }

			foreach (var step in StepList)
			{
				var icon = new ImageControl(Context);
				AddView(icon);
				icon.DataContext = step.Icon;
			}
		}

		private void RemoveSteps()
		{
			var count = ChildCount;

			// The count is captured before the loop because ChildCount shrinks as views are
			// removed. Index 0 is taken on each pass because each removal shifts the remaining
			// children down.
			for (var i = 0; i < count; i++)
			{
				var child = GetChildAt(0);
				RemoveView(child);
				child.Dispose();
			}
		}

		private MvxNotifyCollectionChangedEventSubscription _stepListListener;

		private void ConfigureBindingAndEvents(ObservableCollection<WizardStepViewModel> stepList)
		{
			// The old collection's subscription is disposed before the new one is subscribed, so
			// only the current collection triggers rebuilds.
			if (_stepListListener != null)
			{
				_stepListListener.Dispose();
				_stepListListener = null;
			}

			if (stepList != null)
			{
				_stepListListener = ((INotifyCollectionChanged)stepList).WeakSubscribe(OnStepsCollectionChanged);
			}

			BindStepList();
		}

		private void OnStepsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			BindStepList();
		}

		private ObservableCollection<WizardStepViewModel> _stepList;
		public ObservableCollection<WizardStepViewModel> StepList
		{
			get { return _stepList; }
			set { this.SetProperty(ref _stepList, value, ConfigureBindingAndEvents); }
		}

		private int? _currentStep;
		public int? CurrentStep
		{
			get { return _currentStep; }
			// Changing the step restarts the bar animation toward the new step.
			set { this.SetProperty(ref _currentStep, value, obj => { AnimateProgressBar(); }); }
		}

		private bool _showProgressBar;
		public bool ShowProgressBar
		{
			get { return _showProgressBar; }
			set { this.SetProperty(ref _showProgressBar, value, tmp => { Invalidate(); }); }
		}

		private int _progressRight;
	}
}
