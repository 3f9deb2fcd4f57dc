/*
 * Shows a fixed-height row with a caption on the left and a date text on the right, both
 * vertically centered, on a background color taken from the view model. All three constructors run
 * the same Initialize, whether the view is created in code or inflated with attributes. Initialize
 * creates the labels and then applies layout and bindings. The row's own size and padding are set
 * in SetupLayouts, so any layout params passed by a caller are replaced. Bindings to
 * ReceivedPageElementViewModel wait in DelayBind until a data context is present.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.Common;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class ReceivedPageElementView : GNRelativeLayout
    {
        private LabelControl _receivedLabel;
        private LabelControl _dateLabel;

        public ReceivedPageElementView(Context context) : base(context)
        {
            Initialize();
        }

        public ReceivedPageElementView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public ReceivedPageElementView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            _receivedLabel = this.InitAndAdd<LabelControl>();
            _dateLabel = this.InitAndAdd<LabelControl>();

            SetupLayouts();
            SetupBindings();
        }

        void SetupLayouts()
        {
            // Height is fixed at 44 with 4 of padding above and below, leaving about 36 for the
            // centered labels.
            this.AddRelativeLayoutParams(MatchParent, Context.GetPxValue(44));
            var leftRightPad = this.GetROSLeftRightPadding();
            var topBottom = Context.GetPxValue(4);
            SetPadding(leftRightPad, topBottom, leftRightPad, topBottom);

            _receivedLabel.AddRelativeLayoutParams(WrapContent, WrapContent)
                          .AppendRule(LayoutRules.CenterVertical);

            // Without AlignParentRight both labels would start at the left edge and overlap, since
            // neither is positioned relative to the other.
            _dateLabel.AddRelativeLayoutParams(WrapContent, WrapContent)
                      .AppendRule(LayoutRules.CenterVertical)
                      .AppendRule(LayoutRules.AlignParentRight);
        }

        void SetupBindings()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ReceivedPageElementView, ReceivedPageElementViewModel>();
                set.Bind(_receivedLabel).To(vm => vm.Caption);
                set.Bind(_dateLabel).To(vm => vm.Text);
                // Bind() with no control targets this layout itself. The "BackgroundColor"
                // property is named by string and resolved at runtime, so a misspelling is not
                // caught when compiling.
                set.Bind().For("BackgroundColor").To(vm => vm.BackgroundColor);
                set.Apply();
            });
        }
    }
}
