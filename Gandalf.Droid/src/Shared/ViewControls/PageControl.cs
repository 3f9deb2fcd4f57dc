/*
 * A page container that stacks a header of fixed height, a content frame and a footer, and owns an
 * MvvmCross binding context whose bindings are cleared on disposal. The constructor creates the
 * three children through Initialize. OnMeasure sizes them, and OnLayout places them using those
 * measured sizes.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.ViewControls
{
	public class PageControl : ViewGroup, IMvxBindingContextOwner
	{
		readonly int HeaderHeight;
		public PageControl(Context context) : base(context)
		{
			HeaderHeight = context.GetPxValue(55);
			Initialize();
		}

		void Initialize()
		{
			Header = new HeaderControl(Context);
			AddView(Header);

			Footer = new FooterControl(Context);
			AddView(Footer);

			Frame = new FrameLayout(Context)
			{
				Id = Resource.Id.mainFrame
			};

			AddView(Frame);
			
			// The Context must implement IMvxLayoutInflaterHolder, or this cast throws.
			BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context, null);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			var height = MeasureSpec.GetSize(heightMeasureSpec);
			var width = MeasureSpec.GetSize(widthMeasureSpec);

			Header.MeasureExactWidthAndHeight(width, HeaderHeight);
			Footer.MeasureExactWidth(width, height);
			// The frame gets whatever height the header and footer leave: a height of 1000 with a
			// header of 110 and a footer of 150 gives 740. The footer is measured first so that
			// its MeasuredHeight is known here.
			Frame.MeasureExactWidthAndHeight(width, height - HeaderHeight - Footer.MeasuredHeight);

			SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Header.Layout(0, 0, MeasuredWidth, Header.MeasuredHeight);
			Footer.Layout(0, MeasuredHeight - Footer.MeasuredHeight, MeasuredWidth, MeasuredHeight);
			// The frame fills the space between the header's bottom and the footer's top, so it
			// depends on the two Layout calls above.
			Frame.Layout(0, Header.Bottom, MeasuredWidth, Footer.Top);
		}

		public HeaderControl Header { get; private set; }

		public FrameLayout Frame { get; private set; }

		public FooterControl Footer { get; private set; }
		
		public IMvxBindingContext BindingContext { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				BindingContext.ClearAllBindings();
			}
			base.Dispose(disposing);
		}
	}
}
