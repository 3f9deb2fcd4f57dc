/*
 * Shows an animated alert button stacked above a centred label. Both children and the group itself
 * are visible only while the view model's ShowAlertView is true. Initialize creates and adds the
 * two children. OnPrepareControl binds their visibility and hands the whole view model to the
 * label. OnMeasure picks the group's height, falling back to a default, and measures both children
 * within it; OnLayout then centres the label and places the alert button above it.
 */
using System.Linq.Expressions;
using Android.Content;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Connectivity;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;
using View = Android.Views.View;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("gandalf/droid/shared/viewcontrols/AlertLabelControl")]
    public class AlertLabelControl : ViewGroupBase<AlertLabelControl, AlertLabelViewModel>
    {
        private int _defaultHeight;
        private AlertAnimButton _alertControl;
        private LabelControl _textControl;

        public AlertLabelControl(Context context) : base(context)
        {
            Initialize();
        }

        public AlertLabelControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Fallback height for wrap_content or an unspecified measure spec: 120 passed through
            // GetPxValue.
            _defaultHeight = Context.GetPxValue(120);
            _alertControl = new AlertAnimButton(Context);
            AddView(_alertControl);
            _textControl = new LabelControl(Context);
            AddView(_textControl);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<AlertLabelControl, AlertLabelViewModel> set)
        {
            set.Bind(this).For("Visible").To(vm => vm.ShowAlertView);
            set.Bind(_alertControl).For("Visible").To(vm => vm.ShowAlertView);
            set.Bind(_textControl).For("Visible").To(vm => vm.ShowAlertView);
            // The label is bound to the whole view model rather than to one property, so it reads
            // what it needs from it.
            set.Bind(_textControl).To(vm => vm);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // The label is placed first because the alert button is positioned relative to it.
            _textControl.LayoutCenter(this);
            _alertControl.LayoutCenter(this, _textControl, ViewExtensions.LayoutAlignment.Above);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var width = MeasureSpec.GetSize(widthMeasureSpec);
            var height = MeasureSpec.GetSize(heightMeasureSpec);
            var heightMode = MeasureSpec.GetMode(heightMeasureSpec);

            // Example: a layout height of 200 under an AtMost 500 spec gives 200; wrap_content
            // always gives the default height; match_parent (negative) under Exactly keeps the
            // spec size.
            if (LayoutParameters.Height == ViewGroup.LayoutParams.WrapContent)
            {
                height = _defaultHeight;
            }
            else if (heightMode == MeasureSpecMode.AtMost || heightMode == MeasureSpecMode.Exactly)
            {
                if (LayoutParameters.Height > 0)
                {
                    height = LayoutParameters.Height;
                }
            }
            else if (heightMode == MeasureSpecMode.Unspecified)
            {
                height = _defaultHeight;
            }

            // Children may come out smaller than the chosen box, while the group always reports
            // the full spec width.
            _alertControl.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
            _textControl.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));

            SetMeasuredDimension(width, height);
        }
    }
}
