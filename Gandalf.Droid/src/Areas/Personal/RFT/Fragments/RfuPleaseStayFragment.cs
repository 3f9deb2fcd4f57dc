/*
 * Shows the please-stay screen inside the content frame of both the resume and launch flows. It
 * inflates the layout with bindings to its view model and paints the background in the light
 * theme's background colour. It holds no state, and all content comes from the bound layout.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.RFU;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using MvvmCross.Binding.Droid.BindingContext;
using Gandalf.Droid.Extensions;
using Android.Support.V4.View;
using Android.Animation;
using MvvmCross.Droid.Shared.Attributes;
using Android.App;
using Android.Graphics.Drawables;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform.WeakSubscription;
using Gandalf.ViewModels.Common;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
	/// <summary>
	/// The two MvxFragment attributes let the same fragment be presented under either host view
	/// model.
	/// </summary>
	[MvxFragment(typeof(RfuResumeViewModel),
		 Resource.Id.content_frame,
		 true)]
	[MvxFragment(typeof(RfuLaunchViewModel),
		 Resource.Id.content_frame,
		 true)]
	[Register("gandalf.droid.areas.personal.rfu.fragments.RfuPleaseStayFragment")]
	public class RfuPleaseStayFragment : RosFragment<RfuPleaseStayViewModel>
	{
		public override View OnCreateView(
			 LayoutInflater inflater,
			 ViewGroup container,
			 Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			var ignored = this.BindingInflate(
					 Resource.Layout.RfuPleaseStayView,
					 container,
					 false);
            ignored.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            return ignored;
		}
	}
}
