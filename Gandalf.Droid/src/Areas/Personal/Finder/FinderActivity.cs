/*
 * Hosts a FinderView in a portrait-only, single-top activity and binds the whole FinderViewModel
 * to it. On creation it inflates the layout, applies the binding and checks Play Services. After
 * state is restored, dialogs are closed and then shown again by the view model. Pressing back
 * disposes the view model taken from the view's data context. Permission results are passed to the
 * view as a single flag.
 */
using System.Linq;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Gandalf.Cross.ViewModel;
using Gandalf.Droid.Platform.PlayService;
using Gandalf.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Views;

namespace Gandalf.Droid.Areas.Personal.Finder
{
	[Activity(Label = "", MainLauncher = false, Theme = "@style/DarkTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
	public class FinderActivity : GNBaseActivity<FinderViewModel>
	{
		private FinderView finderView;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.view_finder);
			finderView = FindViewById<FinderView>(Resource.Id.FinderView);
			var set = this.CreateBindingSet<FinderActivity, FinderViewModel>();
			// The view is bound to the view model object itself, so FinderView receives the whole
			// model as its data context.
			set.Bind(finderView).To(vm => vm);
			set.Apply();

			PlayServiceHelper.IsPlayServicesAvailable(this, true);
		}

		protected override void OnPause()
		{
			// The fade pair is set before the base call so leaving this activity fades instead of
			// using the default transition.
			OverridePendingTransition(Resource.Animation.abc_fade_in, Resource.Animation.abc_fade_out);
			base.OnPause();
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);
			// Existing dialogs are closed before the view model shows its dialogs again, so they
			// are not shown twice.
			DialogViewModel.Close();
			ViewModel.ShowDialogs();
		}

		public override void OnBackPressed()
		{
			// Disposal runs after the base back handling; if the data context is null or not a
			// FinderViewModel, nothing is disposed.
			base.OnBackPressed();
			(finderView?.DataContext as FinderViewModel)?.Dispose();
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			// Request code 1 is handled as the location permission request. Permission counts as
			// granted only if every entry was granted. An empty result array counts as not
			// granted.
			if (requestCode == 1)
			{
				finderView.LocationPermissionsGranted = grantResults.Length > 0 && grantResults.All(a => a == Android.Content.PM.Permission.Granted);
			}
		}
	}
}
