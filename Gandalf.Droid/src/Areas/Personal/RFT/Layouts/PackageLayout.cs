/*
 * Lays out a badge label followed by an RFTPackageView in one horizontal row, bound to an
 * UpdateAndRequestPageElementViewModel. Bindings are deferred until a data context exists. The
 * package view receives the whole element view model, and the badge gets its text, test id, font
 * style and color from the badge part. The bound ShowBadge value drives UpdateBagde, which either
 * shows the badge on an oval background colored from the view model or hides it. Measuring squares
 * the badge so the oval draws as a circle, and disposal is guarded so it runs only once.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Personal.RFT.CellViews;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ROS.UpdatesAndRequests;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.RFT.Layouts
{
	public class PackageLayout : BindableLinearLayout<UpdateAndRequestPageElementViewModel>
	{
		private readonly RFTPackageView RFTPackageView;
		private bool _showBadge;
		private GradientDrawable BadgeBackground;
		private readonly TextView BadgeText;
		private readonly int _leftRightMargin;
		private readonly int _topBottomMargin;
		private bool _isDisposed;


		public PackageLayout(Context context) : base(context)
		{
			Orientation = Orientation.Horizontal;
			BadgeText = this.InitAndAdd<TextView>();
			BadgeText.Gravity = GravityFlags.Center;
			BadgeBackground = new GradientDrawable();
			BadgeBackground.SetShape(ShapeType.Oval);
			RFTPackageView = new RFTPackageView(Context);
			AddView(RFTPackageView);
			// The 20 value converted here is used both as the badge's fixed width and as the
			// package view's end margin.
			_leftRightMargin = Context.GetPxValue(20);
			_topBottomMargin = Context.GetPxValue(8);
			SetupLayouts();
			SetupBindings();
		}

		private void PackageLayout_LongClick(object sender, View.LongClickEventArgs e)
		{
		}

		private void SetupLayouts()
		{
			// The badge is _leftRightMargin wide with wrapped height, and it gets 4-value start
			// and end margins converted the same way.
			var parameters = new LayoutParams(_leftRightMargin, LayoutParams.WrapContent);
			parameters.Gravity = GravityFlags.Center;
			parameters.MarginStart = Context.GetPxValue(4);
			parameters.MarginEnd = Context.GetPxValue(4);

			BadgeText.LayoutParameters = parameters;
			BadgeText.SetTextColor(Color.Black);

			var layoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			layoutParameters.MarginEnd = _leftRightMargin;
			layoutParameters.TopMargin = _topBottomMargin;
			layoutParameters.BottomMargin = _topBottomMargin;
			RFTPackageView.LayoutParameters = layoutParameters;
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// After the base pass, the badge is measured again as a square of its larger side, so
			// 30 by 45 px becomes 45 by 45 px.
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			// because to make it look like a circle, width and height must be equal
			if (BadgeText.MeasuredWidth < BadgeText.MeasuredHeight)
			{
				BadgeText.Measure(
					MeasureSpec.MakeMeasureSpec(BadgeText.MeasuredHeight, MeasureSpecMode.Exactly),
					MeasureSpec.MakeMeasureSpec(BadgeText.MeasuredHeight, MeasureSpecMode.Exactly));
			}
			else if (BadgeText.MeasuredWidth > BadgeText.MeasuredHeight)
			{
				BadgeText.Measure(
					MeasureSpec.MakeMeasureSpec(BadgeText.MeasuredWidth, MeasureSpecMode.Exactly),
					MeasureSpec.MakeMeasureSpec(BadgeText.MeasuredWidth, MeasureSpecMode.Exactly));
			}
		}

		private void SetupBindings()
		{
			// Deferring the binding until a data context is set lets the constructor finish before
			// any view model exists.
			this.DelayBind(() =>
			{
				var set = this.CreateBindingSet<PackageLayout, UpdateAndRequestPageElementViewModel>();
				set.Bind(RFTPackageView).To(vm => vm);
				set.Bind(BadgeText).To(vm => vm.Badge.Text.Text.Text);
				// Exposes the badge text's UITestID on the badge view so UI tests can find it.
				set.Bind(BadgeText).For(v => v.BindTestIdentifier()).To(vm => vm.Badge.Text.Text.UITestID);
				set.Bind(BadgeText).For("FontStyle").To(vm => vm.Badge.Text.FontStyle);
				set.Bind(BadgeText).For("TextColor").To(vm => vm.Badge.Text.CurrentColor);
				// A target-less Bind() binds this layout itself, so the view model's ShowBadge
				// reaches the ShowBadge property below.
				set.Bind().For(v => v.ShowBadge).To(vm => vm.ShowBadge);
				set.Apply();
			});
		}

		private void UpdateBagde(bool doShowBadge)
		{
			if (doShowBadge)
			{
				BadgeText.Visibility = ViewStates.Visible;
				// Reads the badge color from ViewModel at the moment of showing, so a view model
				// must already be bound.
				BadgeBackground.SetColor(ViewModel.Badge.BackgroundColor.ToDroidIntColor());
				BadgeBackground.SetCornerRadius(Context.GetPxValue(2));
				BadgeText.Background = BadgeBackground;
			}
			else
			{
				// Invisible rather than Gone keeps the badge's space, so the package view does not
				// shift when the badge toggles.
				BadgeText.Visibility = ViewStates.Invisible;
			}
		}

		public bool ShowBadge
		{
			get => _showBadge;
			// Goes through SetProperty with UpdateBagde as the callback, so visibility and
			// background follow the stored value.
			set => this.SetProperty(ref _showBadge, value, UpdateBagde);
		}

		protected override void Dispose(bool disposing)
		{
			// Repeated Dispose calls return here, so base.Dispose runs at most once.
			if (_isDisposed)
			{
				return;
			}

			_isDisposed = true;
			base.Dispose(disposing);
		}
	}
}
