using Android.Content;
using Android.Runtime;
using Android.Util;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls
{
    /// <summary>
    /// Text label bound to a LabelViewModel: its text and test id, its font style, then its current
    /// colour (which wins over the style's colour), and its click command.
    /// </summary>
    [Register("gandalf/droid/shared/viewcontrols/LabelControl")]
    public class LabelControl : LabelBase<LabelControl, LabelViewModel>
    {
        public LabelControl(Context context) : base(context)
        {
        }

        public LabelControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public LabelControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<LabelControl, LabelViewModel> set)
        {
            set.Bind(this).For(t => t.Text).To(vm => vm.Text.Text);
            set.Bind(this).For(v => v.BindTestIdentifier()).To(vm => vm.Text.UITestID);
            set.Bind(this).For("FontStyle").To(vm => vm.FontStyle);
            set.Bind(this).For("TextColor").To(vm => vm.CurrentColor);
            set.Bind(this).For("Click").To(vm => vm.Click);
        }
    }
}
