/*
 * A startup rule that shows the live-assistance permission view through ShowViewRuleAsync when
 * asking for microphone, camera and call permissions still applies. IsMatchAsync combines
 * CanAskForPermission with three further checks: the rule is not already executing, and the VoIP
 * manager is neither bound nor in a call. CanAskForPermission first checks tele-audiology or the
 * test-mode setting and the onboarding permission setting. It then decides from the three
 * permission statuses, with different rules depending on whether tele-audiology is enabled in the
 * cloud registration.
 */
using System;
using System.Threading.Tasks;
using Cloud;
using Gandalf.Classes;
using Gandalf.Managers.VoipManager;
using Gandalf.ViewModels;
using Model;
using static Model.CommonCheckerJSON;
using Persistence;
using Xamarin.Essentials;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class LiveAssistancePermissionRule : ShowViewRuleAsync<LiveAssistancePermissionViewModel, bool>
    {
        private readonly ICrossPlatformPermissions _crossPlatformPermissions;
        private readonly IPersistenceManager _persistenceManger;
        private readonly ICloudManager _cloudManager;
        private readonly IHearingModel _hearingModel;
        private readonly IVoipManager _voipManager;

        public LiveAssistancePermissionRule(
            ICrossPlatformPermissions crossPlatformPermissions,
            IPersistenceManager persistenceManager,
            ICloudManager cloudManager,
            IHearingModel hearingModel,
            IVoipManager voipManager)
        {
            _crossPlatformPermissions = crossPlatformPermissions;
            _persistenceManger = persistenceManager;
            _cloudManager = cloudManager;
            _hearingModel = hearingModel;
            _voipManager = voipManager;
        }

        public override bool ShowInDemoMode => false;

        public override async Task<bool> IsMatchAsync()
        {
            var canAskForPermission = await CanAskForPermission();
            // IsExecuting comes from RuleAsync and is true between Start and the end of Wait, so
            // the view is not offered again while it is showing.
            return canAskForPermission && !IsExecuting && !_voipManager.IsBound && !_voipManager.IsInCall();
        }

        private async Task<bool> CanAskForPermission()
        {
            // Outside tele-audiology, or in demo mode, the check still continues when the
            // test-mode setting is on.
            if (!(CommonBrandData.TeleAudiologyEnabled && _cloudManager.Register.IsTeleAudiologyEnabled && !DemoModeHelper.IsInDemoMode))
            {
                if (!_persistenceManger.GetUserSettingAsBool("testSettings.la.testModeVisible"))
                {
                    return false;
                }
            }

            // The setting defaults to true when absent, so only an explicit false blocks the
            // prompt.
            if (!_persistenceManger.GetUserSettingAsBool("settings.onboarding.AskPermissionAllowed", true))
            {
                return false;
            }

            var microphonePermissionStatus = await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.Microphone);
            var cameraPermissionStatus = await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.Camera);
            var answerTheCallPermissionStatus = await _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.AnswerPhoneCall);

            if (_cloudManager.Register.IsTeleAudiologyEnabled)
            {
                var canAsk = true;

                // On Android, a denial of any of the three permissions skips the checks below, so
                // canAsk stays true.
                var anyDeniedOnDroid = _hearingModel.RunningOnDroid &&
                    (microphonePermissionStatus == PermissionStatus.Denied ||
                     cameraPermissionStatus == PermissionStatus.Denied ||
                     answerTheCallPermissionStatus == PermissionStatus.Denied);

                if (!anyDeniedOnDroid)
                {
                    // Elsewhere, a denied or a granted microphone or camera stops the prompt. For
                    // example, microphone Unknown with camera Granted gives false.
                    if (microphonePermissionStatus == PermissionStatus.Denied ||
                        cameraPermissionStatus == PermissionStatus.Denied)
                    {
                        canAsk = false;
                    }
                    else if (microphonePermissionStatus == PermissionStatus.Granted ||
                        cameraPermissionStatus == PermissionStatus.Granted)
                    {
                        canAsk = false;
                    }
                }

                // A granted microphone with an Unknown camera status turns the prompt back on,
                // whatever the branches above decided.
                if (microphonePermissionStatus == PermissionStatus.Granted && cameraPermissionStatus == PermissionStatus.Unknown)
                {
                    canAsk = true;
                }

                return canAsk;
            }

            // && binds tighter than ||, so this reads as: microphone not granted, or camera
            // neither granted nor denied. For example, microphone Granted with camera Denied gives
            // false, and microphone Denied gives true.
            return microphonePermissionStatus != PermissionStatus.Granted ||
                   cameraPermissionStatus != PermissionStatus.Granted &&
                   cameraPermissionStatus != PermissionStatus.Denied;
        }
    }
}
