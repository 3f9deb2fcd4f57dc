// Stand-in for Mono.Android (not served): Android.Telecom.TelecomManager, the phone's calls.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Telecom
{
    /// <summary>
    /// Keeps the registered phone accounts. An incoming call is handed to the connection service
    /// named by its account, as Telecom binds to it; the connection it makes is the ringing call,
    /// which accepting answers and ending disconnects.
    /// </summary>
    public class TelecomManager : Java.Lang.Object
    {
        public const string ExtraIncomingCallAddress = "android.telecom.extra.INCOMING_CALL_ADDRESS";
        public const string ExtraPhoneAccountHandle = "android.telecom.extra.PHONE_ACCOUNT_HANDLE";
        public const string ExtraStartCallWithVideoState = "android.telecom.extra.START_CALL_WITH_VIDEO_STATE";

        private readonly Dictionary<PhoneAccountHandle, PhoneAccount> _accounts = new Dictionary<PhoneAccountHandle, PhoneAccount>();
        private Connection _call;

        internal TelecomManager()
        {
        }

        public PhoneAccount GetPhoneAccount(PhoneAccountHandle account) => _accounts.TryGetValue(account, out var found) ? found : null;

        public void RegisterPhoneAccount(PhoneAccount account) => _accounts[account.AccountHandle] = account;

        /// <summary>
        /// A call for an account that is not registered throws, as on Android.
        /// </summary>
        public void AddNewIncomingCall(PhoneAccountHandle phoneAccount, Bundle extras)
        {
            if (!_accounts.ContainsKey(phoneAccount))
            {
                throw new Java.Lang.SecurityException("This PhoneAccountHandle is not registered: " + phoneAccount);
            }

            var service = (ConnectionService)Activator.CreateInstance(Java.Lang.Class.ForName(phoneAccount.ComponentName.ClassName).Type, true);
            var request = new ConnectionRequest(phoneAccount, extras?.GetParcelable(ExtraIncomingCallAddress) as Net.Uri, extras);
            var connection = service.OnCreateIncomingConnection(phoneAccount, request);
            if (connection == null)
            {
                service.OnCreateIncomingConnectionFailed(phoneAccount, request);
                return;
            }

            _call = connection;
            connection.OnShowIncomingCallUi();
        }

        public void AcceptRingingCall() => _call?.OnAnswer();

        public bool EndCall()
        {
            var call = _call;
            _call = null;
            call?.OnDisconnect();
            return call != null;
        }
    }
}
