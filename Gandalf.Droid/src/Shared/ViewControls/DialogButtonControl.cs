/*
 * Shows a dialog button as a text label drawn over a rounded border. OnPrepareControl binds the
 * click, label text and border colour to a DialogButtonViewModel and sets the label padding and
 * border sizes once from that view model. The label's measured size plus the control's padding
 * gives the button's size. DispatchDraw paints the border first so that the label is drawn on top
 * of it.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics.Drawables;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels;
using Android.Graphics;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("gandalf/droid/shared/viewcontrols/DialogButtonControl")]
    public class DialogButtonControl : ViewGroupBase<DialogButtonControl, DialogButtonViewModel>
    {
        private readonly LabelControl Label;
        private readonly RoundBorderDrawable RoundBorderDrawable;

        public DialogButtonControl(Context context) : base(context)
        {
            Label = new LabelControl(Context);
            AddView(Label);
            RoundBorderDrawable = new RoundBorderDrawable();
        }
        
        /// <summary>
        /// Reads ViewModel directly, so the view model must be set before this runs. Only click,
        /// label and border colour stay bound; insets, border width and corner radius are copied
        /// once and will not follow later changes.
        /// </summary>
        protected override void OnPrepareControl(MvvmCross.Binding.BindingContext.MvxFluentBindingDescriptionSet<DialogButtonControl, DialogButtonViewModel> set)
        {
            set.Bind<DialogButtonControl>(this).For("Click").To(vm => vm.Click);
            set.Bind<LabelControl>(Label).To(s => s.Label);
            set.Bind<RoundBorderDrawable>(RoundBorderDrawable).For(v => (object)v.BorderColor).To(s => (object)s.BorderColor);

            // Each inset is cast to int before conversion, so any fractional part is dropped
            // first.
            Label.SetPadding(Context.GetPxValue((int)ViewModel.LeftInset), Context.GetPxValue((int)ViewModel.TopInset), Context.GetPxValue((int)ViewModel.RightInset), Context.GetPxValue((int)ViewModel.BottomInset));
            RoundBorderDrawable.BorderWidth = Context.GetPxValue(ViewModel.BorderWidth);
            RoundBorderDrawable.CornerRadius = Context.GetPxValue(ViewModel.CornerRadius);
        }

        protected override void OnMeasure(Base.MeasureSpecContainer measureSpecContainer)
        {
            // The label may use up to the available width, but its height is left unspecified so
            // the text is never clipped vertically.
            Label.Measure(MeasureSpec.MakeMeasureSpec(measureSpecContainer.Width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(measureSpecContainer.Height, MeasureSpecMode.Unspecified));
            SetMeasuredDimension(PaddingLeft + PaddingRight + Label.MeasuredWidth, PaddingTop + PaddingBottom + Label.MeasuredHeight);
        }
        
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The label sits at the top-left corner and ignores the control's own padding. That
            // padding only widens the measured size and insets the border.
            Label.Layout(0, 0, Label.MeasuredWidth, Label.MeasuredHeight);
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // Only the top-left edge is inset by the border width. For example, with zero padding,
            // border width 2 and a 100x40 size, the bounds are (2, 2, 100, 40).
            RoundBorderDrawable.SetBounds((int)(PaddingLeft + RoundBorderDrawable.BorderWidth), (int)(PaddingTop + RoundBorderDrawable.BorderWidth), MeasuredWidth - PaddingRight, MeasuredHeight - PaddingBottom);
            RoundBorderDrawable.Draw(canvas);

            // Drawing the children after the border keeps the label on top of it.
            base.DispatchDraw(canvas);
        }
    }
}
