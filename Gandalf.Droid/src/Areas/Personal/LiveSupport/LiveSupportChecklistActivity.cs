using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.OpenTok;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.LiveSupport
{
    /// <summary>
    /// The checklist before live assistance (My hearing): the hearing aids connected and charged,
    /// the phone's battery, the internet, and the microphone and camera the call needs; a row
    /// that is not OK and can be mended (microphone, camera) asks for the permission on a tap.
    /// </summary>
    [Activity(Label = "LiveSupportChecklistActivity", Theme = "@style/LightTheme.LiveSupport")]
    public class LiveSupportChecklistActivity : GNBaseActivity<LiveAssistanceChecklistViewModel>
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.live_support_checklist_activity);

            var set = this.CreateBindingSet<LiveSupportChecklistActivity, LiveAssistanceChecklistViewModel>();
            set.Bind(FindViewById<HeaderControl>(Resource.Id.live_assistance_checklist_header)).For(v => v.DataContext).To(vm => vm.HeaderViewModel);
            set.Bind(FindViewById<LabelControl>(Resource.Id.checkListViewHeader)).To(vm => vm.CheckLabel);
            set.Bind(FindViewById<LabelControl>(Resource.Id.live_assistance_checklist_body)).To(vm => vm.BodyTopLabel);
            set.Bind(FindViewById<LabelControl>(Resource.Id.live_assistance_checklist_bottom_text)).To(vm => vm.BodyBottomLabel);
            BindItem(set, nameof(LiveAssistanceChecklistViewModel.HearingAidsConnectedItem), Resource.Id.live_assistance_checklist_hi_status,
                Resource.Id.live_assistance_checklist_hi_connection, Resource.Id.live_assistance_checklist_hi_connection_status, Resource.Id.live_assistance_checklist_hearingiads_check);
            BindItem(set, nameof(LiveAssistanceChecklistViewModel.HearingAidsPoweredItem), Resource.Id.live_assistance_checklist_battery_low,
                Resource.Id.live_assistance_checklist_hi_battery, Resource.Id.live_assistance_checklist_hi_battery_status, Resource.Id.live_assistance_checklist_battery_check);
            BindItem(set, nameof(LiveAssistanceChecklistViewModel.MobileDeviceItem), Resource.Id.live_assistance_checklist_mobile_battery,
                Resource.Id.live_assistance_checklist_mobile_unit, Resource.Id.live_assistance_checklist_mobile_unit_battery_status, Resource.Id.live_assistance_checklist_mobile_check);
            BindItem(set, nameof(LiveAssistanceChecklistViewModel.InternetItem), Resource.Id.live_assistance_checklist_mobile_internet,
                Resource.Id.live_assistance_checklist_internet, Resource.Id.live_assistance_checklist_internet_status, Resource.Id.live_assistance_checklist_internet_check);
            BindItem(set, nameof(LiveAssistanceChecklistViewModel.MicrophoneItem), Resource.Id.live_assistance_checklist_mobile_microphone,
                Resource.Id.live_assistance_checklist_microphone, Resource.Id.live_assistance_checklist_microphone_status, Resource.Id.live_assistance_checklist_microphone_check);
            BindItem(set, nameof(LiveAssistanceChecklistViewModel.CameraItem), Resource.Id.live_assistance_checklist_mobile_camera,
                Resource.Id.live_assistance_checklist_camera, Resource.Id.live_assistance_checklist_camera_status, Resource.Id.live_assistance_checklist_camera_check);
            set.Apply();
        }

        /// <summary>
        /// One row: its icon, top and bottom text and status mark; the row's tap runs the item's
        /// command (only the microphone and camera rows have one).
        /// </summary>
        void BindItem(MvxFluentBindingDescriptionSet<LiveSupportChecklistActivity, LiveAssistanceChecklistViewModel> set, string item, int icon, int top, int bottom, int check)
        {
            set.Bind(FindViewById<ImageControl>(icon)).To(item + ".Icon");
            set.Bind(FindViewById<LabelControl>(top)).To(item + ".TopLabel");
            set.Bind(FindViewById<LabelControl>(bottom)).To(item + ".BottomLabel");
            set.Bind(FindViewById<ImageControl>(check)).To(item + ".CheckmarkIcon");
            set.Bind((View)FindViewById(top).Parent.Parent).For("Click").To(item + ".DialogLaunchCommand");
        }

        /// <summary>
        /// Back from the settings app (or any return to the screen) reads the permissions again.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.DidBecomeActiveCommand.Execute();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // The permission rule asks through Xamarin.Essentials, whose requests complete only
            // when the results are forwarded to it.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            ViewModel.CloseViewCommand.Execute();
            base.OnBackPressed();
        }
    }
}
