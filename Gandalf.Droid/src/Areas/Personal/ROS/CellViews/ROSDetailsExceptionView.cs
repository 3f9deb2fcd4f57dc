/*
 * Lays out one horizontal row that pairs an icon with a message and binds both to a
 * ROSDetailsExceptionViewModel. The icon name and test id go to the image, and the message text,
 * test id and font style go to the label. The constructor sets orientation and padding and adds
 * the image before the label, which puts the icon on the left. It then sets layout params and
 * registers bindings that wait for a data context.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
	public class ROSDetailsExceptionView : BindableLinearLayout
	{
		private readonly ImageControl Image;
		private readonly TextView Label;

		public ROSDetailsExceptionView(Context context) : base(context)
		{
			this.Orientation = Orientation.Horizontal;
			this.AddLinearLayoutParams(MatchParent, WrapContent);
			var leftRightPadding = this.GetROSLeftRightPadding();
			var topBottomPadding = Context.GetPxValue(4);
			this.SetPadding(leftRightPadding, topBottomPadding, leftRightPadding, topBottomPadding);

			Image = this.InitAndAdd<ImageControl>(MatchParent);
			Label = this.InitAndAdd<TextView>(MatchParent);

			SetupLayouts();
			SetupBindings();
		}

		private void SetupLayouts()
		{
			// The image keeps its natural size, is centered vertically against the text and has a
			// 4-unit right margin separating it from the label.
			Image.AddLinearLayoutParams(WrapContent, WrapContent).AppendGravity(GravityFlags.CenterVertical).AppendMargins(0, 0, Context.GetPxValue(4), 0);
			Label.AddLinearLayoutParams(MatchParent, WrapContent).AppendGravity(GravityFlags.CenterVertical);
		}

		private void SetupBindings()
		{
			this.DelayBind(() =>
			{
				var bindingSet = this.CreateBindingSet<ROSDetailsExceptionView, ROSDetailsExceptionViewModel>();
				bindingSet.Bind(Image).For("ImageSrc").To(vm => vm.Icon.IconName);
				bindingSet.Bind(Image).For(v => v.BindTestIdentifier()).To(vm => vm.Icon.UITestID);
				// The label's text and test id both come from Message.Text, while its font style
				// comes from Message directly.
				bindingSet.Bind(Label).To(vm => vm.Message.Text.Text);
				bindingSet.Bind(Label).For(v => v.BindTestIdentifier()).To(vm => vm.Message.Text.UITestID);
                bindingSet.Bind(Label).For("FontStyle").To(vm => vm.Message.FontStyle);
				bindingSet.Apply();
			});

		}
	}
}
