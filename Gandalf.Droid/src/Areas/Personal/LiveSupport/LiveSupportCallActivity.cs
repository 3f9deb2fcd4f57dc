/*
 * Shows an incoming live-support call screen, even over the lock screen, and lets the user answer
 * or reject a call held by the VoIP manager. OnCreate resolves the manager, attaches the two
 * button handlers and a DeviceStoppedRinging handler, then binds the caller labels. When ringing
 * stops, DismissCallScreen detaches those same handlers and closes the view model. A rejection is
 * acted on only if the manager's active call matches the connection service's current call. An
 * answer passes the active call to AnswerCall and only logs the outcome. The back button is
 * ignored.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common.Logging;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform;
using Gandalf.Droid.Platform.VoIP;
using Gandalf.ViewModels;
using Gandalf.Managers.VoipManager;
using CyveZo.XPlatform.CloudCommonData;
using Gandalf.ViewModels.OpenTok;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Cross.Bindings;

namespace Gandalf.Droid.Areas.Personal.LiveSupport
{
    [Activity(Label = "LiveSupportCallActivity", Theme = "@style/LightTheme.LiveSupport")]
    public class LiveSupportCallActivity : GNBaseActivity<LiveAssistanceCallViewModel>
    {
        /// <summary>
        /// Static, so every instance of this activity shares one logger.
        /// </summary>
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<LiveSupportCallActivity>();

        /// <summary>
        /// Resolved in OnCreate and then used by the answer, end and dismiss handlers.
        /// </summary>
        private IVoipManager _voipCallManager;
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards permission results to Xamarin.Essentials so its pending permission requests
            // complete, then passes them on to the base activity.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Exceptions during setup are logged and not rethrown. Any handlers attached before a
            // failure stay attached.
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.activity_live_support_call);

                // Lets the call screen appear over the lock screen, dismiss the keyguard, turn the
                // display on and keep it on while ringing.
                Window.AddFlags(WindowManagerFlags.DismissKeyguard | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn | WindowManagerFlags.KeepScreenOn);

                _voipCallManager = Mvx.Resolve<IVoipManager>();
                var buttonAnswerCall = FindViewById<ImageButton>(Resource.Id.btnAnwserCall);
                var buttonEndCall = FindViewById<ImageButton>(Resource.Id.btnEndCall);
                // These handlers are named methods rather than lambdas, so DismissCallScreen can
                // detach them with -=.
                buttonAnswerCall.Click += CallAcceptedByUser;
                buttonEndCall.Click += CallRejectedByUser;

                // The manager's event keeps a reference to this activity until DismissCallScreen
                // removes the handler.
                _voipCallManager.DeviceStoppedRinging += DismissCallScreen;

                SetupBindings();
            }
            catch (Exception e)
            {
                logger.Error(e, "Caught expection in OnCreate");
            }
        }

        private void SetupBindings()
        {
            LabelControl nameAndTitle = FindViewById<LabelControl>(Resource.Id.textViewName);
            LabelControl specialityLocation = FindViewById<LabelControl>(Resource.Id.textViewDescription);

            var set = this.CreateBindingSet<LiveSupportCallActivity, LiveAssistanceCallViewModel>();
            set.Bind(nameAndTitle).To(vm => vm.Title);
            set.Bind(nameAndTitle).For(v => v.BindTestIdentifier()).To(vm => vm.Title.UITestID);

            set.Bind(specialityLocation).To(vm => vm.LabelFromName);
            set.Bind(specialityLocation).For(v => v.BindTestIdentifier()).To(vm => vm.LabelFromName.UITestID);
            set.Apply();
        }

        private void DismissCallScreen(object sender, EventArgs e)
        {
            logger.Info("DismissCallScreen");

            // The buttons are looked up again because OnCreate kept them only as locals.
            var buttonAnswerCall = FindViewById<ImageButton>(Resource.Id.btnAnwserCall);
            var buttonEndCall = FindViewById<ImageButton>(Resource.Id.btnEndCall);
            buttonAnswerCall.Click -= CallAcceptedByUser;
            buttonEndCall.Click -= CallRejectedByUser;

            _voipCallManager.DeviceStoppedRinging -= DismissCallScreen;
            NavigationHelper.Close(ViewModel);
            logger.Info("DismissCallScreen - ViewModel was closed");
        }

        private void CallRejectedByUser(object sender, EventArgs e)
        {
            logger.Info("CallRejectedByUser");

            var voipCloudWrapper = Mvx.Resolve<IVoipCloudWrapper>();
            var voipManager = Mvx.Resolve<IVoipManager>();
            if (voipCloudWrapper == null || voipManager == null)
            {
                return;
            }

            if (!voipManager.IsInCall())
            {
                logger.Warn("CallRejectedByUser: ActiveCall is null (WARNING)");
                return;
            }

            // Stops if the manager's active call is not the call held by
            // VoipCallConnectionService, so a different call is never reported or ended.
            if (!voipManager.ActiveCall.CallID.Equals(VoipCallConnectionService.CurrentVoipCallConnection.CallUuid))
            {
                logger.Error("CallRejectedByUser: CallID does not match (ERROR)");
                return;
            }

            // A rejection is reported to the cloud, with the DoNotDisturb code, only while the
            // call is still unconnected. That call is not awaited. A connected call is simply
            // ended.
            if (!voipManager.IsConnected)
            {
                voipCloudWrapper.ReportCallRejectedAsync(voipManager.ActiveCall, TAAppRejectedReasonCode.DoNotDisturb);
            }
            _voipCallManager.RequestSystemToEndCall();

            // If the user presses the End Call button from within the app, the system notification still appears, and the user can then 
            // touches the notification panel, is then stuck in the app (as if we hadn't ended the call) and they can no longer look up their 
            // number or use the phone as usual. Putting the app in the background so the user is taken back to the home screen fixes this.
            var keyGuard = (Android.App.KeyguardManager)GetSystemService(Context.KeyguardService);
            // InKeyguardRestrictedInputMode is true while the lock screen is showing, and in that
            // case the task is sent to the back.
            if(keyGuard.InKeyguardRestrictedInputMode())
            {
                // Lock phone was pressed, return to home screen.
                MoveTaskToBack(true);
            }
        }

        private void CallAcceptedByUser(object sender, EventArgs e)
        {
            logger.Info("CallAcceptedByUser");

            // The answer is not awaited. The success flag only chooses which message is logged,
            // and no view changes here.
            _voipCallManager.AnswerCall(_voipCallManager.ActiveCall, delegate (bool success)
            {
                if (success)
                {
                    logger.Info("CallAcceptedByUser Call Accepted Succesfully");
                }
                else
                {
                    logger.Info("CallAcceptedByUser Failed to accept call");
                }
            });
        }

        /// <summary>
        /// Leaving out the base call stops the back button from closing the call screen.
        /// </summary>
        public override void OnBackPressed()
        {
            // Do nothing (Don't dismiss Activity when back is pressed)
        }
    }
}
