/*
 * Permission-request screen of the pairing entry flow: the view model raises events and this
 * fragment answers each with an Android action, such as requesting location permission, opening
 * the app's settings page, resolving location settings through Google Play services, or asking for
 * Bluetooth. Handlers are attached in the OnCreate(View) hook and detached in OnDestroy. Resume
 * and pause notifications reach the view model through a Handler, so they run after the current
 * lifecycle callback returns.
 */
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;

namespace Gandalf.Droid.Areas.EntryFlow
{
    [MvxFragment(typeof(EntryFlowViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.entryflow.PairingFlowPermissionRequestFragment")]
    public class PairingFlowPermissionRequestFragment : EntryFlowBaseFragment<EntryFlowPermissionRequestViewModel>
    {
        private IPermissionManager _permissionManager;
        private Handler _resumeHandler;

        protected override int ResourceLayoutId => Resource.Layout.pairing_entry_flow_permissions_request_fragment;

        protected override void OnCreate(View view)
        {
            base.OnCreate(view);

            // This screen never shows the scanning spinner, so it is taken out of the layout
            // rather than just hidden.
            spinnerControl.Visibility = ViewStates.Gone;
            _permissionManager = Mvx.GetSingleton<IPermissionManager>();
            // Created on the thread running OnCreate, so posted callbacks run on that thread's
            // looper.
            _resumeHandler = new Handler();

            ViewModel.ShowRequestPermission += ShowRequestPermission;

            ViewModel.GoToSettings += GoToSettings;

            ViewModel.DisplayLocationServiceEnableDialog += DisplayLocationSettingsRequest;

            ViewModel.DisplayBluetoothEnableDialog += ShowBluetoothEnableDialog;

            var set = this.CreateBindingSet<PairingFlowPermissionRequestFragment, EntryFlowPermissionRequestViewModel>();
            set.Bind(imageControl).For("ImageSrc").To(vm => vm.HiImage.IconName).WithConversion("DroidAnimateUnselected");
            set.Bind(bottomImageControl).To(vm => vm.BottomImage);
            set.Bind(bottomImageControl).For("Click").To(vm => vm.ShowExplanationCommand);
            set.Apply();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel.ShowRequestPermission -= ShowRequestPermission;
            ViewModel.GoToSettings -= GoToSettings;
            ViewModel.DisplayLocationServiceEnableDialog -= DisplayLocationSettingsRequest;
            ViewModel.DisplayBluetoothEnableDialog -= ShowBluetoothEnableDialog;
        }

        public override void OnResume()
        {
            base.OnResume();
            _permissionManager.UpdatePermissionParameters(Activity);
            // Permission state is refreshed first so the view model's resume logic reads current
            // values; posting defers that logic until this callback has returned.
            _resumeHandler.Post(ViewModel.OnResume);
        }

        public override void OnPause()
        {
            // Queued before base.OnPause, but the view model's pause logic runs only when the
            // message queue reaches it, after this method returns.
            _resumeHandler.Post(ViewModel.OnPause);
            base.OnPause();
        }

        private void ShowRequestPermission()
        {
            _permissionManager.RequestLocationPermissions(Activity);
        }

        private void GoToSettings()
        {
            Intent intent = new Intent("android.settings.APPLICATION_DETAILS_SETTINGS");
            Uri uri = Uri.FromParts("package", Context.PackageName, null);
            intent.SetData(uri);
            // Keeps the opened settings screen out of the recents list.
            intent.AddFlags(ActivityFlags.ExcludeFromRecents);
            StartActivity(intent);
        }

        private async void DisplayLocationSettingsRequest()
        {
            var googleApiClientBuilder = new GoogleApiClient.Builder(Activity)
                .AddApi(Android.Gms.Location.LocationServices.API);

            var googleApiClient = googleApiClientBuilder.Build();
            googleApiClient.Connect();

            // High accuracy with a 10000 ms interval and 5000 ms fastest interval; this request
            // only describes which location settings are checked below.
            var locationRequest = Android.Gms.Location.LocationRequest.Create()
                .SetPriority(Android.Gms.Location.LocationRequest.PriorityHighAccuracy)
                .SetInterval(10000)
                .SetFastestInterval(5000);

            var locationSettingsBuilder = new Android.Gms.Location.LocationSettingsRequest.Builder()
                .AddLocationRequest(locationRequest);
            locationSettingsBuilder.SetAlwaysShow(false);

            var result = await Android.Gms.Location.LocationServices.SettingsApi.CheckLocationSettingsAsync(googleApiClient, locationSettingsBuilder.Build());
            // Only the resolvable case is handled: the system dialog is started with request code
            // 0, while success or any other status leaves the method with nothing done.
            if (result.Status.StatusCode == Android.Gms.Location.LocationSettingsStatusCodes.ResolutionRequired)
            {
                result.Status.StartResolutionForResult(this.Activity, 0);
                return;
            }
        }

        private void ShowBluetoothEnableDialog()
        {
            Intent enableIntent = new Intent(Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
            // Started without asking for a result, so this fragment gets no callback on whether
            // Bluetooth was turned on.
            StartActivity(enableIntent);
        }
    }
}
