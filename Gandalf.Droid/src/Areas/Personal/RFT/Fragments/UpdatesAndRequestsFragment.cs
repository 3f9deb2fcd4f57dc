/*
 * Hosts the updates-and-requests screen. OnCreateView returns a code-built
 * UpdatesAndRequestsLayout bound to this fragment's view model. OnResume asks the view model to
 * refresh its items every time the fragment returns to the foreground.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.Base;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.ROS.UpdatesAndRequests;
using Android.Widget;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
	using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
	using MvvmCross.Droid.Support.V7.RecyclerView;
	using Gandalf.Droid.Areas.Personal.RFT.Layouts;
	using ViewModels.Droid;

	[MvxFragment(typeof(DroidActivityViewModel), Resource.Id.content_frame, true)]
	[Register("UpdatesAndRequestsFragment")]
	public class UpdatesAndRequestsFragment : RosFragment<UpdatesAndRequestsViewModel>
	{
		#region Overrides

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);
			return new UpdatesAndRequestsLayout(Context) { DataContext = ViewModel, TransitionGroup = true };
		}

		public override void OnResume()
		{
			base.OnResume();
			// The refresh is skipped when no view model is set, rather than throwing.
			if (ViewModel != null)
			{
				ViewModel.UpdateItems(true, true);
			}
		}

		#endregion
	}
}
