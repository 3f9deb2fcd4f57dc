/*
 * Registers the app's self-managed Telecom phone account and, on API 25 and below, gets the user
 * to enable it before a VoIP call. RegisterAndGetPhoneAccountHandle builds a handle from
 * VoipCallConnectionService and a fixed id. It registers the account only if Telecom does not
 * already know it, and it returns the handle or null. On API 25 and below,
 * EnableCallingAccountOnAndroidNougat opens the system screen for enabling the account, stores the
 * callback and waits for the app to regain focus. The app state handler then reports whether the
 * account is now enabled and removes its own subscription. On later versions the callback gets
 * true at once.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telecom;
using Common.Logging;
using Gandalf.Droid.Platform.VoIP;
using Gandalf.Managers.VoipManager;
using Model.Managers;
using static Android.Provider.Settings;
using Application = Android.App.Application;

namespace Gandalf.Droid.Platform.VoIP
{
    public class DroidVoipCallingPrepManager : IDroidVoipCallingPrepManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DroidVoipCallingPrepManager>();

        private readonly TelecomManager _telecomManager;
        private readonly IAppStateManager _appStateManager;

        /// <summary>
        /// Both numbers are PhoneAccount capability bit flags written as integers, so they can be
        /// combined with a bitwise OR.
        /// </summary>
        private const int CAPABILITY_SELF_MANAGED = 2048; // Google docs says optional. But seems mandatory. Only works if specified. On Android Nougat.
        private const int CAPABILITY_CALL_PROVIDER = 2; // Needed for OTSubscriberKit.setAudioLevel to work. Needed only on Android Nougat
        /// <summary>
        /// Serves as both the handle id and the account label. GetPhoneAccount and
        /// RegisterAndGetPhoneAccountHandle must build an identical handle; a changed value would
        /// make Telecom see a different, unregistered account.
        /// </summary>
        private const string ACCOUNT_HANDLE_ID = "Live Assistance Call";

        /// <summary>
        /// Pending callback from the latest enable request. It is cleared once it has been answered
        /// on focus gain.
        /// </summary>
        EnablePhoneAccountCallback _enablePhoneAccountCallback;

        public DroidVoipCallingPrepManager(IAppStateManager appStateManager)
        {
            _telecomManager = Application.Context.GetSystemService(Context.TelecomService) as TelecomManager;
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            // Subscribed from construction. If focus is gained before any enable request, the
            // handler finds no callback, invokes nothing and unsubscribes.
            _appStateManager.AppStateChanged += _appStateManager_AppStateChanged;
        }

        public bool IsPhoneAccountEnabledOnNougat()
        {
            var account = GetPhoneAccount();
            // Telecom returns null for an account that was never registered, and that case reads
            // as not enabled.
            return account != null && account.IsEnabled;
        }

        public bool IsRunningOnAndroidNougat()
        {
            // NMr1 is API 25, so this is true for Android 7.1 and every older version.
            return Build.VERSION.SdkInt <= BuildVersionCodes.NMr1;
        }

        public bool RegisterPhoneAccount()
        {
            var phoneAccountHandle = RegisterAndGetPhoneAccountHandle();
            return (phoneAccountHandle != null);
        }

        public void EnableCallingAccountOnAndroidNougat(EnablePhoneAccountCallback callback)
        {
            if (Build.VERSION.SdkInt > BuildVersionCodes.NMr1)
            {
                //EnablePhoneAccountCallback is only needed on Nougat.
                callback?.Invoke(true);
                return;
            }

            var account = GetPhoneAccount();
            // If the account is not registered, the callback gets false and no settings screen is
            // opened.
            if (account != null)
            {
                if (account.IsEnabled)
                {
                    callback?.Invoke(true);
                    return;
                }

                logger.Info("Asking user to enable phone account.");
                _enablePhoneAccountCallback = callback;
                // Removing before adding leaves exactly one subscription, so the handler fires
                // once. A newer callback replaces an earlier one that never fired.
                _appStateManager.AppStateChanged -= _appStateManager_AppStateChanged;
                _appStateManager.AppStateChanged += _appStateManager_AppStateChanged;

                Intent enablePhoneAccountIntent = new Intent();
                // An explicit component opens the system Telecom screen that lists calling
                // accounts. NewTask is required because the activity is started from the
                // application context rather than from an activity.
                enablePhoneAccountIntent.SetComponent(new ComponentName("com.android.server.telecom",
                    "com.android.server.telecom.settings.EnableAccountPreferenceActivity"));
                enablePhoneAccountIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                Application.Context.StartActivity(enablePhoneAccountIntent);
            }
            else
            {
                callback?.Invoke(false);
            }
        }

        /// <summary>
        /// Static so it can be called without an instance. Any failure, including a missing Telecom
        /// service or an exception thrown by Telecom, returns null instead of throwing.
        /// </summary>
        public static PhoneAccountHandle RegisterAndGetPhoneAccountHandle()
        {
            logger.Info("Registering Phone account if not registered.");
            try
            {
                // The handle pairs the connection service component with the fixed id, so Telecom
                // directs calls for this account to VoipCallConnectionService.
                PhoneAccountHandle phoneAccountHandle = new PhoneAccountHandle(
                    new ComponentName(Application.Context, Java.Lang.Class.FromType(typeof(VoipCallConnectionService)).Name),
                    ACCOUNT_HANDLE_ID);

                TelecomManager telecomManager = Application.Context.GetSystemService(Context.TelecomService) as TelecomManager;
                if (telecomManager != null)
                {
                    PhoneAccount account = telecomManager.GetPhoneAccount(phoneAccountHandle);
                    // Registers only when Telecom has no account for the handle. Repeated calls
                    // leave an existing account, and whether it is enabled, unchanged.
                    if (account == null)
                    {
                        logger.Info("Registering new account.");
                        //CAPABILITY_SELF_MANAGED: Means we will provide our own UI to the system telecomanager.
                        if (Build.VERSION.SdkInt > BuildVersionCodes.NMr1)
                        {
                            logger.Info("Running on Android on api level above 25");
                            account = new PhoneAccount.Builder(phoneAccountHandle, ACCOUNT_HANDLE_ID)
                            .SetCapabilities(CAPABILITY_SELF_MANAGED)
                            .Build();
                        }
                        else
                        {
                            logger.Info("Running on Android below api level 25(Nougat)");
                            // SetCapabilities replaces the flags rather than adding to them, so
                            // both are combined into one call, giving 2050.
                            account = new PhoneAccount.Builder(phoneAccountHandle, ACCOUNT_HANDLE_ID)
                            .SetCapabilities(CAPABILITY_SELF_MANAGED | CAPABILITY_CALL_PROVIDER)
                            .Build();
                        }
                        telecomManager.RegisterPhoneAccount(account);
                        // Read again after registering, so the log shows the account as Telecom
                        // stored it.
                        account = telecomManager.GetPhoneAccount(phoneAccountHandle);
                    }
                    logger.Info("Phone Account Registered with OS. {0}, IsEnabled {1} :" + account.Label, account.IsEnabled);
                    return phoneAccountHandle;
                }
                return null;
            }
            catch (Exception e)
            {
                logger.Error("Exception while registering phone account : " + e.Message);
                return null;
            }
        }

        private PhoneAccount GetPhoneAccount()
        {
            PhoneAccountHandle phoneAccountHandle = new PhoneAccountHandle(
                      new ComponentName(Application.Context, Java.Lang.Class.FromType(typeof(VoipCallConnectionService)).Name),
                      ACCOUNT_HANDLE_ID);

            return _telecomManager.GetPhoneAccount(phoneAccountHandle);
        }

        private void _appStateManager_AppStateChanged(object sender, Model.Managers.AppStateChangedEventArgs appState)
        {
            // Acts only when focus changes to gained. Other state changes and focus losses keep
            // both the subscription and the pending callback.
            if (appState.IsAppFocusedChanged && appState.New.IsAppFocused)
            {
                _enablePhoneAccountCallback?.Invoke(this.IsPhoneAccountEnabledOnNougat());
                // The handler unsubscribes after a focus gain; each
                // EnableCallingAccountOnAndroidNougat call subscribes it again.
                _appStateManager.AppStateChanged -= this._appStateManager_AppStateChanged;
                _enablePhoneAccountCallback = null;
            }
        }
    }
}
