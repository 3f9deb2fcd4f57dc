/*
 * Shows a live-assistance permission dialog with No and Yes buttons and reports the user's choice
 * through OnCompletion. Execute first registers a phone account, but only when the optional
 * Android prep manager was supplied and the device runs Android; then it builds the dialog. No
 * sets the ask-permission setting to false, refreshes the badges and reports false. Yes starts the
 * mandatory VoIP permission request and writes two settings. The request's callback refreshes the
 * badges and reports true, whatever status it receives.
 */
using Gandalf.Classes;
using Gandalf.Managers.StartupManager.Rules;
using Gandalf.Managers.VoipManager;
using Persistence;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels
{
    public class LiveAssistancePermissionViewModel : MvxViewModel, IRuleShowDialog<bool>
    {
        private readonly IAppInfo _appInfo;
        private readonly IPersistenceManager _persistenceManager;
        private readonly ICrossPlatformPermissions _crossPlatformPermissions;
        private readonly IVoipPermissionsBadgeManager _permissionsBadgeManager;
        private readonly IDroidVoipCallingPrepManager _droidVoipCallingPrepManager;

        /// <summary>
        /// The prep manager is optional and may stay null, while each of the other four
        /// dependencies throws ArgumentNullException when null.
        /// </summary>
        public LiveAssistancePermissionViewModel(IAppInfo appInfo, IPersistenceManager persistenceManager, ICrossPlatformPermissions crossPlatformPermissions, IVoipPermissionsBadgeManager permissionsBadgeManager, IDroidVoipCallingPrepManager droidVoipCallingPrepManager = null)
        {
            _appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _crossPlatformPermissions = crossPlatformPermissions ?? throw new ArgumentNullException(nameof(crossPlatformPermissions));
            _permissionsBadgeManager = permissionsBadgeManager ?? throw new ArgumentNullException(nameof(permissionsBadgeManager));
            _droidVoipCallingPrepManager = droidVoipCallingPrepManager;
        }

        public void Execute()
        {
            // Both checks are needed: a null manager skips registration even on Android, and a
            // supplied manager does nothing on other platforms.
            if (_droidVoipCallingPrepManager != null && DeviceInfo.Platform == DevicePlatform.Android)
            {
                _droidVoipCallingPrepManager.RegisterPhoneAccount();
            }

            DialogButtonViewModel noButton = DialogViewModelInitArguments.CreateDefaultButton(
                new StringsIds("ROSNewRsrLabelBeforeWeBeginLabelNo"),
                new MvxCommand(() =>
                {    
                    // Both answers set this setting to false, and only Yes also sets the
                    // native-dialog setting to true.
                    _persistenceManager.SetUserSetting("settings.onboarding.AskPermissionAllowed", false);

                    // Update badges
                    _permissionsBadgeManager.Update();

                    // Notify of completion
                    OnCompletion?.Invoke(this, false);
                }),
                true
            );

            DialogButtonViewModel yesButton = DialogViewModelInitArguments.CreateDefaultButton(
                new StringsIds("ROSNewRsrLabelBeforeWeBeginLabelYes"),
                new MvxCommand(() =>
                {
                    // This should trigger permissions request logic
                    _crossPlatformPermissions.RequestPermissionsMandatoryForVoip(true, HandleCrossPlatformVoipPermissionsCallbackDelegate);

                    // These writes follow the request call and do not depend on the permission
                    // status it later reports.
                    _persistenceManager.SetUserSetting("settings.onboarding.AskPermissionAllowed", false);
                    _persistenceManager.SetUserSetting("settings.onboarding.NativePermissionDialogAllowed", true);
                }),
                true
            );

            // The body is the permissions text with ${appName} replaced by the app's name,
            // followed by two newlines and then the title string.
            DialogViewModel.ShowDialog(
                new StringsIds("MyCyvezoAssistMenuTitleLiveAssistance"),  
                new StringsIds("LiveAssistancePermissionsBody").Replace("${appName}", _appInfo.AppName) + System.Environment.NewLine + System.Environment.NewLine +
                    new StringsIds("LiveAssistancePermissionsTitle"),        
                new List<DialogButtonViewModel>() { noButton, yesButton }, 
                float.NaN,
                DialogPlacement.NotSet,
                null,
                false,
                null,
                true,
                GNOrientation.Horizontal, 
                UITestIDs.DialogBoxDemoModePricePoint, 
                new Common.IconViewModel() { IconName = "live_assistance", NormalColor = SharedThemeManager.LightTheme.Element },
                true);
        }

        /// <summary>
        /// Carries false when No is chosen, and true when the permission callback runs, for any
        /// permission status.
        /// </summary>
        public event EventHandler<bool> OnCompletion;

        #region Private

        /// <summary>
        /// The status argument is ignored, so a denied request still reports true.
        /// </summary>
        private void HandleCrossPlatformVoipPermissionsCallbackDelegate(Xamarin.Essentials.PermissionStatus permissionStatus)
        {
            // Update badges
            _permissionsBadgeManager.Update();

            // Notify of completion
            OnCompletion?.Invoke(this, true);
        }

        #endregion
    }
}
