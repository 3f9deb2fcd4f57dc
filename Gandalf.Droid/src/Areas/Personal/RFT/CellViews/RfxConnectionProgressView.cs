/*
 * A view that stacks a connection status control, a thin horizontal progress bar and a text label.
 * OnMeasure makes the status control and bar 80% of the available width and the label the full
 * width, and fixes the view's own height. OnLayout places the status control first, then puts the
 * bar just below it and the label below the bar, so each child's position depends on the one laid
 * out before it. OnPrepareControl drives all three children from the view model's
 * ConnectionStatus.
 */
using System;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;


namespace Gandalf.Droid.Areas.Personal.RFT.CellViews
{
    public class RfxConnectionProgressView : ViewGroupBase<RfxConnectionProgressView,
        ConnectionProgressViewModel>
    {
        //Controls..
        private readonly ConnectionStatusControl ConnectionStatusControl;

        private readonly Android.Widget.ProgressBar HorizontalProgressControl;
        private readonly LabelControl ConnectionLabel;

        private readonly int DefaultHeight;
        private readonly int ProgressHeight;

        public RfxConnectionProgressView(Android.Content.Context context) : base(context)
        {
            // Both heights are converted to pixels once, here, by GetPxValue, so later measure and
            // layout passes reuse the same pixel values.
            DefaultHeight = Context.GetPxValue(236);
            ProgressHeight = Context.GetPxValue(10);

            ConnectionStatusControl = new ConnectionStatusControl(Context, null);
            AddView(ConnectionStatusControl);
            ConnectionStatusControl.ForceInitializeOfControl();

            // The horizontal AppCompat style goes in the style-resource argument with defStyleAttr
            // 0, so that style decides how the bar is drawn.
            HorizontalProgressControl = new
                Android.Widget.ProgressBar(Context, null, 0, Resource.Style.Widget_AppCompat_ProgressBar_Horizontal);
            AddView(HorizontalProgressControl);

            ConnectionLabel = new LabelControl(Context);
            AddView(ConnectionLabel);
        }

        protected override void OnMeasure(MeasureSpecContainer measureSpecContainer)
        {
            // For example, a width of 1080 px gives a maxWidth of 864 px, which the status control
            // and the bar share.
            var maxWidth = (int)(measureSpecContainer.Width * 0.8);

            ConnectionStatusControl.Measure(MeasureSpec.MakeMeasureSpec(maxWidth, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(measureSpecContainer.Height, MeasureSpecMode.Unspecified));

            HorizontalProgressControl.Measure(MeasureSpec.MakeMeasureSpec(maxWidth, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(ProgressHeight, MeasureSpecMode.Exactly));

            ConnectionLabel.Measure(MeasureSpec.MakeMeasureSpec(measureSpecContainer.Width, MeasureSpecMode.Exactly),
                MeasureSpec.MakeMeasureSpec(measureSpecContainer.Height, MeasureSpecMode.Unspecified));

            // The reported height is always DefaultHeight, whatever the children measured or the
            // parent's height spec allowed.
            SetMeasuredDimension(measureSpecContainer.Width, DefaultHeight);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            ConnectionStatusControl.LayoutCenter(this);

            // The bar takes the status control's left and right edges, so the status control must
            // be laid out first. Its top sits 5 units below that control, and its bottom is that
            // top plus its measured height (ProgressHeight).
            HorizontalProgressControl.Layout(
                ConnectionStatusControl.Left,
                ConnectionStatusControl.Bottom + Context.GetPxValue(5),
                ConnectionStatusControl.Right,
                HorizontalProgressControl.MeasuredHeight + ConnectionStatusControl.Bottom + Context.GetPxValue(5));

            // The label is placed relative to the bar's final bounds, so this call has to come
            // after the bar's Layout call.
            ConnectionLabel.LayoutCenter(this, HorizontalProgressControl, ViewExtensions.LayoutAlignment.Below);
        }

        /// <summary>
        /// The status control gets a new wrapper holding the ConnectionStatus reference as it is at
        /// this moment. This is a one-off assignment, not a binding, while the bar and label
        /// bindings below follow ConnectionStatus.
        /// </summary>
        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<RfxConnectionProgressView,
                ConnectionProgressViewModel> set)
        {
            // Pass down connection data context..
            ConnectionStatusControl.DataContext = new EntryFlowProgressBaseViewModel
                {ConnectionViewModel = ViewModel.ConnectionStatus};

            // Fader animation..
            set.Bind(HorizontalProgressControl)
                .For("GNVisible")
                .To(vm => vm.ConnectionStatus.DisplayProgress);

            // Progress state..
            set.Bind(HorizontalProgressControl)
                .For(v => v.Progress)
                .To(vm => vm.ConnectionStatus.Progress);


            // Connection status label..
            set.Bind(ConnectionLabel)
                .To(vm => vm.ConnectionStatus.ProgressStatusLabel);
        }
    }
}
