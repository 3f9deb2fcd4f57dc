/*
 * Shows a loading message above a centered indeterminate spinner as a vertical cell. The label's
 * text, test identifier and font style are bound from a LoadingViewModel. The constructor sets
 * orientation and padding and adds both controls, then applies their layout params and registers
 * the bindings.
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
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.BindingContext;
using static Android.Views.ViewGroup.LayoutParams;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
	public class LoadingView : BindableLinearLayout
	{
		private readonly TextView Label;
		private readonly GNIndeterminateProgress Spinner;

		public LoadingView(Context context) : base(context)
		{
			this.Orientation = Orientation.Vertical;
			this.AddLinearLayoutParams(MatchParent, WrapContent);

			var leftRightPadding = this.GetROSLeftRightPadding();
			var topBottomPadding = Context.GetPxValue(4);
			this.SetPadding(leftRightPadding, topBottomPadding, leftRightPadding, topBottomPadding);

			// Label is added before Spinner, so the text sits above the spinner; swapping these
			// two lines would reverse their order.
			Label = this.InitAndAdd<LabelControl>(MatchParent);
			Spinner = this.InitAndAdd<GNIndeterminateProgress>(MatchParent);

			SetupLayouts();
			SetupBindings();
		}

		private void SetupLayouts()
		{
			Label.AddLinearLayoutParams(MatchParent, WrapContent);
			// The spinner keeps its own size, is centered horizontally and sits 8 units below the
			// label.
			Spinner.AddLinearLayoutParams(WrapContent, WrapContent).AppendGravity(GravityFlags.Center).AppendMargins(0, Context.GetPxValue(8), 0, 0);
		}

		private void SetupBindings()
		{
			// DelayBind holds the binding set until the view has a data context, so the lambda may
			// run after the constructor returns.
			this.DelayBind(() =>
			{
				var bindingSet = this.CreateBindingSet<LoadingView, LoadingViewModel>();
				bindingSet.Bind(Label).To(vm => vm.Message.Text);
				bindingSet.Bind(Label).For(v => v.BindTestIdentifier()).To(vm => vm.Message.UITestID);
				bindingSet.Bind(Label).For("FontStyle").To(vm => vm.MessageStyle);
				bindingSet.Apply();
			});
		}
	}
}
