/*
 * Builds a horizontal row with a fixed-size bullet label followed by a message label, padded by
 * the ROS left/right padding and 8 units top and bottom. Initialize creates both labels first,
 * because SetupLayouts and SetupBindings both use them. DelayBind postpones the binding to
 * ListItemPageElementViewModel's Bullet and Text until a data context is present.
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
    public class ListItemPageElementView : BindableLinearLayout
    {
        private LabelControl _bullet;
        private LabelControl _message;

        public ListItemPageElementView(Context context) : base(context)
        {
            Initialize();
        }

        void Initialize()
        {
            Orientation = Orientation.Horizontal;
            this.AddLinearLayoutParams(MatchParent, WrapContent);
            var pad = Context.GetPxValue(8);
            var leftRightPad = this.GetROSLeftRightPadding();
            SetPadding(leftRightPad, pad, leftRightPad, pad);

            _bullet = this.InitAndAdd<LabelControl>();
            _message = this.InitAndAdd<LabelControl>();

            SetupLayouts();
            SetupBindings();
        }

        void SetupLayouts()
        {
            // The bullet box is fixed at 20 by 21, so every row's message starts at the same
            // offset whatever the bullet text is.
            _bullet.AddLinearLayoutParams(Context.GetPxValue(20), Context.GetPxValue(21));

            _message.AddLinearLayoutParams(WrapContent, WrapContent)
                    .AppendMargins(Context.GetPxValue(8), 0, 0, 0);
        }

        void SetupBindings()
        {
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ListItemPageElementView, ListItemPageElementViewModel>();
                set.Bind(_bullet).To(vm => vm.Bullet);
                set.Bind(_message).To(vm => vm.Text);
                set.Apply();
                // Centers the bullet text horizontally inside its fixed 20-wide box.
                _bullet.Gravity = Android.Views.GravityFlags.CenterHorizontal;
            });
        }
    }
}
