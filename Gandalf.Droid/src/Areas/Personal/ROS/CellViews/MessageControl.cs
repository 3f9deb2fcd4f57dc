/*
 * A list row that shows a page's message. It adds a full-width label inside itself. Once a data
 * context arrives, it binds the label's text and its own background colour to a
 * MessagePageElementViewModel.
 */
using Android.Content;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    /// <summary>
    /// A message row of a page: its label across the width on the message's background colour.
    /// </summary>
    public class MessageControl : BindableLinearLayout
    {
        private LabelControl _message;

        public MessageControl(Context context) : base(context)
        {
            Initialize();
        }

        void Initialize()
        {
            Orientation = Orientation.Vertical;
            this.AddLinearLayoutParams(MatchParent, WrapContent);
            // The value 8, converted by GetPxValue, pads the top and bottom; the sides use the
            // shared ROS padding.
            var pad = Context.GetPxValue(8);
            var leftRightPad = this.GetROSLeftRightPadding();
            SetPadding(leftRightPad, pad, leftRightPad, pad);

            _message = this.InitAndAdd<LabelControl>();
            _message.AddLinearLayoutParams(MatchParent, WrapContent);

            // Deferred so the bindings are made against the row's data context once it is set, not
            // at construction.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<MessageControl, MessagePageElementViewModel>();
                set.Bind(_message).To(vm => vm.Message);
                set.Bind(this).For("BackgroundColor").To(vm => vm.BackgroundColor).WithConversion("DroidColorFromColor");
                set.Apply();
            });
        }
    }
}
