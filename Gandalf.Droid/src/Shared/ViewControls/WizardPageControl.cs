/*
 * Builds a wizard page as a relative layout with three children: a header that holds a step status
 * control at the top, a footer at the bottom and a content frame between them. The constructor
 * creates and adds the children first, then assigns their layout rules. The frame's rules refer to
 * the header and footer ids. The header subclass measures its title and the status control, and
 * after the base layout it centers the status control beneath the title.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.Droid.Shared.ViewControls.Base;

namespace Gandalf.Droid.Shared.ViewControls
{
	[Register("gandalf/droid/shared/viewcontrols/WizardPageControl")]
	public class WizardPageControl : GNRelativeLayout
	{
		public WizardPageControl(Context context) : base(context)
		{
			Initialize();
		}

		private void Initialize()
		{
			Header = this.InitAndAdd<HeaderWizardStatusControl>(Resource.Id.wizard_page_control_header);
			Footer = this.InitAndAdd<FooterControl>(Resource.Id.wizard_page_control_footer);
			Frame = this.InitAndAdd<FrameLayout>(-1);
			Frame.Id = Resource.Id.page_control_frame_id;

			var headerParams = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			headerParams.AddRule(LayoutRules.AlignParentTop);

			var footerParams = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			footerParams.AddRule(LayoutRules.AlignParentBottom);

			var frameParams = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// Because the frame must sit below the header and above the footer, its MatchParent
			// height is limited to the space between those two views.
			frameParams.AddRule(LayoutRules.Below, Header.Id);
			frameParams.AddRule(LayoutRules.Above, Footer.Id);

			Header.LayoutParameters = headerParams;
			Footer.LayoutParameters = footerParams;
			Frame.LayoutParameters = frameParams;
		}

		public HeaderWizardStatusControl Header { get; private set; }
		public FrameLayout Frame { get; private set; }
		public FooterControl Footer { get; private set; }
	}


	[Register("gandalf/droid/shared/viewcontrols/HeaderWizardStatusControl")]
	public class HeaderWizardStatusControl : HeaderControl
	{
		private WizardStatusControl _wizardStatusControl;

		public HeaderWizardStatusControl(Context context) : base(context, null)
		{
			Initialize();
		}

		void Initialize()
		{
			_wizardStatusControl = new WizardStatusControl(Context);
			AddView(_wizardStatusControl);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			var width = MeasureSpec.GetSize(widthMeasureSpec);
			var height = MeasureSpec.GetSize(heightMeasureSpec);

			// Both children are measured with AtMost specs taken from the header's own size, so
			// neither reports a size larger than the header.
			_title.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
			_wizardStatusControl.Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);

			// This runs after the base layout, so the title already has its final position when
			// the status control is centered under it.
			_wizardStatusControl.LayoutCenter(this, _title, ViewExtensions.LayoutAlignment.Below);
		}

		public WizardStatusControl Status
		{
			get => _wizardStatusControl;
			// Setting this property makes the value the inner control's data context. Reading it
			// returns the control itself, not that value.
			set => _wizardStatusControl.DataContext = value;
		}
	}



}
