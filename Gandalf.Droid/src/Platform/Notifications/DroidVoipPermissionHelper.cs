/*
 * Reports, through static properties, which runtime permissions the calling feature lacks,
 * together with two onboarding flags kept in user settings. The per-permission checks ask the
 * application context on every read, so they reflect grants made later; the two call permissions
 * count as missing only from Android 8 on. The aggregate properties combine these checks, and the
 * persisted flag marking the native dialog as shown turns "missing" into "denied by the user". The
 * persistence manager is resolved from the MvvmCross container when the class is first touched, so
 * its registration must come before any access.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Common.Logging;

namespace Gandalf.Droid.Platform.Notifications
{
    public class DroidVoipPermissionHelper
    {
        readonly static ILogger logger = LogProvider.LogManager.GetLogger<DroidVoipPermissionHelper>();
        /// <summary>
        /// Resolved during static initialisation; if the container cannot resolve it then, the type
        /// initialiser fails and every later use of this class throws.
        /// </summary>
        readonly static global::Persistence.IPersistenceManager _persistenceManager = MvvmCross.Platform.Mvx.Resolve<global::Persistence.IPersistenceManager>();

        public static bool IsUserPresentedWithNativePermissionDialog
        {
            get
            {
                // Defaults to false, so until the flag is written the denial check below reports
                // false.
                return _persistenceManager.GetUserSettingAsBool("settings.onboarding.NativePermissionDialogAllowed", false);
            }
            set
            {
                _persistenceManager.SetUserSetting("settings.onboarding.NativePermissionDialogAllowed", value);
            }
        }

        public static bool CanShowLiveAssistancePermissionDialog
        {
            get
            {
                // Defaults to true, so the live assistance permission dialog may be shown until
                // false is stored.
                return _persistenceManager.GetUserSettingAsBool("settings.onboarding.AskPermissionAllowed", true);
            }
            set
            {
                _persistenceManager.SetUserSetting("settings.onboarding.AskPermissionAllowed", value);
            }
        }

        public static bool IsAndroid8OrLater
        {
            get
            {
                // NMr1 is API 25, so the strict comparison is true from API 26 (Android 8.0)
                // upward.
                return Build.VERSION.SdkInt > BuildVersionCodes.NMr1;
            }
        }

        public static bool ManageOwnCallsPermissionIsMissing
        {
            get
            {
                // Below Android 8 the check short-circuits before CheckSelfPermission, so the
                // permission is treated as present.
                return IsAndroid8OrLater && Application.Context.CheckSelfPermission(global::Android.Manifest.Permission.ManageOwnCalls) != Permission.Granted;
            }
        }

        public static bool AnswerPhoneCallsPermissionIsMissing
        {
            get
            {
                return IsAndroid8OrLater && Application.Context.CheckSelfPermission(global::Android.Manifest.Permission.AnswerPhoneCalls) != Permission.Granted;
            }
        }

        public static bool RecordAudioPermissionIsMissing
        {
            get
            {
                return Application.Context.CheckSelfPermission(global::Android.Manifest.Permission.RecordAudio) != Permission.Granted;
            }
        }

        public static bool CameraPermissionIsMissing
        {
            get
            {
                return Application.Context.CheckSelfPermission(global::Android.Manifest.Permission.Camera) != Permission.Granted;
            }
        }

        public static bool OneOrMorePermissionsAreMissing
        {
            get
            {
                // Stops at the first missing permission; on Android 7, for example, only the
                // microphone or camera check can make this true.
                return ManageOwnCallsPermissionIsMissing || AnswerPhoneCallsPermissionIsMissing || RecordAudioPermissionIsMissing || CameraPermissionIsMissing;
            }
        }

        public static bool OneOrMorePermissionsWasActivilyDeniedByUser
        {
            get
            {
                // Example: camera not granted and the dialog flag stored as true gives true; the
                // same missing camera with the flag still at its default false gives false.
                return OneOrMorePermissionsAreMissing && IsUserPresentedWithNativePermissionDialog;
            }
        }

        /// <summary>
        /// For debugging purposes
        /// </summary>
        public static void LogPermissionValues()
        {
            logger.Trace("IsUserPresentedWithNativePermissionDialog: " + IsUserPresentedWithNativePermissionDialog);
            logger.Trace("CanShowLiveAssistancePermissionDialog: " + CanShowLiveAssistancePermissionDialog);
            logger.Trace("IsAndroid8OrLater: " + IsAndroid8OrLater);
            logger.Trace("ManageOwnCallsPermissionIsMissing: " + ManageOwnCallsPermissionIsMissing);
            logger.Trace("AnswerPhoneCallsPermissionIsMissing: " + AnswerPhoneCallsPermissionIsMissing);
            logger.Trace("RecordAudioPermissionIsMissing: " + RecordAudioPermissionIsMissing);
            logger.Trace("CameraPermissionIsMissing: " + CameraPermissionIsMissing); 
            logger.Trace("OneOrMorePermissionsAreMissing: " + OneOrMorePermissionsAreMissing); 
            logger.Trace("OneOrMorePermissionsWasActivilyDeniedByUser: " + OneOrMorePermissionsWasActivilyDeniedByUser); 
        }
    }
}
