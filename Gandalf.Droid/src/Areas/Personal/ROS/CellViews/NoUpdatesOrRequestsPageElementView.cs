/*
 * Lays out a vertical block of header, message and button, bound to
 * NoUpdatesOrRequestsPageElementViewModel's Header, Message and RequestHelpButton. Initialize
 * applies the shared ROS left/right padding and creates the three controls. It then sizes and
 * spaces them in SetupLayouts and registers the bindings. DelayBind holds the binding set until
 * the view gets its data context, so a freshly built view shows no content until then.
 */
using Android.Content;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.UpdatesAndRequests;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class NoUpdatesOrRequestsPageElementView : BindableLinearLayout
    {
        private LabelControl _header;
        private LabelControl _message;
        private ButtonControl _button;

        public NoUpdatesOrRequestsPageElementView(Context context) : base(context)
        {
            Initialize();
        }

        void Initialize()
        {
            Orientation = Orientation.Vertical;
            this.AddLinearLayoutParams(MatchParent, WrapContent);
            this.SetROSLeftRightPadding();

            _header = this.InitAndAdd<LabelControl>();
            _message = this.InitAndAdd<LabelControl>();
            _button = this.InitAndAdd<ButtonControl>();

            SetupLayouts();
            SetupBindings();
        }

        void SetupLayouts()
        {
            // Header and message share 40-unit side margins. The vertical gaps come from the
            // header's 20 above and 20 below and the message's 20 below, because the message adds
            // nothing on top.
            _header.AddLinearLayoutParams(WrapContent, WrapContent)
                   .AppendMargins(Context.GetPxValue(40), Context.GetPxValue(20), Context.GetPxValue(40), Context.GetPxValue(20));

            _message.AddLinearLayoutParams(WrapContent, WrapContent)
                    .AppendMargins(Context.GetPxValue(40), Context.GetPxValue(0), Context.GetPxValue(40), Context.GetPxValue(20));

            // The button is inset further, with 60-unit sides, and its 11-unit bottom margin
            // closes the block.
            _button.AddLinearLayoutParams(WrapContent, WrapContent)
                   .AppendMargins(Context.GetPxValue(60), Context.GetPxValue(0), Context.GetPxValue(60), Context.GetPxValue(11));
        }

        void SetupBindings()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<NoUpdatesOrRequestsPageElementView, NoUpdatesOrRequestsPageElementViewModel>();
                set.Bind(_header).To(vm => vm.Header);
                set.Bind(_message).To(vm => vm.Message);
                // As with the labels, no For(...) is given, so each control's default binding
                // target receives the value.
                set.Bind(_button).To(vm => vm.RequestHelpButton);
                set.Apply();
            });
        }
    }
}
