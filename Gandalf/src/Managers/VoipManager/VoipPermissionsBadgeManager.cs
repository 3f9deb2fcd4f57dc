/*
 * Computes a 0-or-1 badge count for missing call permissions (camera, microphone and, on Android,
 * answering phone calls) and saves it through the badge manager. Update can be called directly,
 * and it also runs when the app regains focus. On focus, it runs only if the brand enables
 * tele-audiology and either the cloud registration enables it outside demo mode or a test-mode
 * setting is on. The constructor subscribes to app-state changes and the finalizer unsubscribes.
 */
using System;

using CyveZo.XPlatform.Helpers;

using Gandalf.Classes;
using Xamarin.Essentials;

namespace Gandalf.Managers.VoipManager
{
    public class VoipPermissionsBadgeManager : IVoipPermissionsBadgeManager
    {
        /// <summary>
        /// droidVoipCallingPrepManager is optional; without it the phone-answer check is skipped
        /// and never raises the badge.
        /// </summary>
        public VoipPermissionsBadgeManager(ICrossPlatformPermissions crossPlatformPermissions, IBadgeManager badgeManager, Cloud.ICloudManager cloudManager, Persistence.IPersistenceManager persistenceManager, Model.Managers.IAppStateManager appStateManager, IDroidVoipCallingPrepManager droidVoipCallingPrepManager=null)
        {
            _cloudManager = cloudManager;
            _crossPlatformPermissions = crossPlatformPermissions ?? throw new ArgumentNullException(nameof(crossPlatformPermissions));
            _badgeManager = badgeManager ?? throw new ArgumentNullException(nameof(badgeManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            _droidVoipCallingPrepManager = droidVoipCallingPrepManager;

            _appStateManager.AppStateChanged += AppStateChanged;
        }

        ~VoipPermissionsBadgeManager()
        {
            _appStateManager.AppStateChanged -= AppStateChanged;
        }

        public void Update()
        {
            // Each check blocks on its task's Result, so Update runs synchronously on the calling
            // thread.
            var cameraPermissions = _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.Camera).Result;
            var microphonePermissions = _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.Microphone).Result;
            // This flag is true when the phone-answer permission is missing: on Nougat with the
            // phone account disabled, or otherwise when the status is Denied.
            var phoneCallAnswerPermissiosn = false;

            if (DeviceInfo.Platform == DevicePlatform.Android && _droidVoipCallingPrepManager != null)
            {
                if (_droidVoipCallingPrepManager.IsRunningOnAndroidNougat() && !_droidVoipCallingPrepManager.IsPhoneAccountEnabledOnNougat())
                {
                    phoneCallAnswerPermissiosn = true;
                }
                else
                {
                    var permissionStatus = _crossPlatformPermissions.CheckPermissionStatusAsync(GandalfPermissionEnums.AnswerPhoneCall).Result;
                    if (permissionStatus == PermissionStatus.Denied)
                    {
                        phoneCallAnswerPermissiosn = true;
                    }
                }

            }

            bool newValue;
            // With tele-audiology registered, or once the user has entered the checklist view,
            // only an Unknown camera or microphone status raises the badge; before that, Denied
            // does too. E.g. camera Denied and microphone Granted gives 1 only in the last branch.
            if (_cloudManager.Register.IsTeleAudiologyEnabled)
            {
                newValue =    cameraPermissions == PermissionStatus.Unknown || 
                           microphonePermissions == PermissionStatus.Unknown || phoneCallAnswerPermissiosn;
            }
            else
            {
                if(_persistenceManager.GetUserSettingAsBool("settings.voip.HasUserEnteredCheckListView", false))
                {
                    newValue = cameraPermissions == PermissionStatus.Unknown || 
                           microphonePermissions == PermissionStatus.Unknown || phoneCallAnswerPermissiosn;
                }
                else
                {
                    newValue = cameraPermissions == PermissionStatus.Unknown || 
                           microphonePermissions == PermissionStatus.Unknown ||
                           cameraPermissions == PermissionStatus.Denied ||
                           microphonePermissions == PermissionStatus.Denied || phoneCallAnswerPermissiosn;
                }
            }
            _badgeManager.SetCount(newValue ? 1 : 0, "PermissionsCountKey");
            // The count is saved right away rather than left for a later save.
            _badgeManager.Save();
        }

        private void AppStateChanged(object sender, Model.Managers.AppStateChangedEventArgs e)
        {
            // Only the change into focus triggers a refresh; losing focus or other state changes
            // do not.
            if (e.IsAppFocusedChanged && e.New.IsAppFocused)
            {
                UpdatePermission();
            }
        }

        private void UpdatePermission()
        {
            if (!Model.CommonCheckerJSON.CommonBrandData.TeleAudiologyEnabled)
            {
                return;
            }

            if ((_cloudManager.Register.IsTeleAudiologyEnabled && !DemoModeHelper.IsInDemoMode) || _persistenceManager.GetUserSettingAsBool("testSettings.la.testModeVisible"))
            {
                Update();
            }
        }

        #region Members
        private readonly ICrossPlatformPermissions _crossPlatformPermissions;
        private readonly IBadgeManager _badgeManager;
        private readonly Cloud.ICloudManager _cloudManager;
        private readonly Persistence.IPersistenceManager _persistenceManager;
        private readonly Model.Managers.IAppStateManager _appStateManager;
        private readonly IDroidVoipCallingPrepManager _droidVoipCallingPrepManager;

        #endregion
    }
}
