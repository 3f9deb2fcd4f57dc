/*
 * Builds a fixed-height cell on ScrollViewBase that shows one dispenser message. The constructor
 * sizes and adds a single label, and OnPrepareControl binds that label to the view model's Message
 * through the set ScrollViewBase supplies.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Utilities.Metrics;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.RFT.CellViews
{
    public class MessageFromDispenserView : ScrollViewBase<MessageFromDispenserView, MessageFromDispenserPageElementViewModel>
    {
        private readonly int DefaultHeight;

        private readonly LabelControl Message;

        private readonly int TopMargin, LeftRightMargin;

        public MessageFromDispenserView(Context context) : base(context)
        {
            // All three sizes come from UiMetrics constants passed through GetPxValue with this
            // view's Context, and are readonly, so they are fixed once construction ends.
            DefaultHeight = Context.GetPxValue(UiMetrics.MESSAGE_FROM_DISPENSER_VIEW_DEFAULT_HEIGHT);
            TopMargin = Context.GetPxValue(UiMetrics.MessageScreenElementsMargin);
            LeftRightMargin = Context.GetPxValue(UiMetrics.GlobalHorizontalPadding);

            // create child control
            Message = new LabelControl(Context);
            // The label is padded only at the top and sides; the bottom padding is 0, so the text
            // may run to the cell's lower edge.
            Message.SetPadding(LeftRightMargin, TopMargin, LeftRightMargin, 0);
            Message.LayoutParameters = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

            AddView(Message);

            // The cell's height stays at DefaultHeight whatever the message length, while the
            // label fills the width and wraps its own height.
            LayoutParameters = new FrameLayout.LayoutParams(LayoutParams.MatchParent, DefaultHeight);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<MessageFromDispenserView, MessageFromDispenserPageElementViewModel> set)
        {
            // No For(...) is given, so the label's default MvvmCross binding target receives the
            // message.
            set.Bind(Message).To(vm => vm.Message);
        }
    }
}
