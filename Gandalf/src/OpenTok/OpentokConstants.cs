namespace Gandalf.OpenTok
{
    /// <summary>
    /// Keys saved in the bundle, used to restore a call after the session expires.
    /// </summary>
    public static class OpentokConstants
    {
        // We save a few bundle keys for later use, in case when the app has been idle for a long time, so the session may expire.
        // This way we can reconnect or put the user on hold.
        public const string BundleKey_ApiKey = "ApiKey";
        public const string BundleKey_SessionID = "SessionID";
        public const string BundleKey_TokenID = "TokenID";
        public const string BundleKey_CallID = "CallID";
        public const string BundleKey_IsLooping = "IsLooping";
        public const string BundleKey_FakeIsInCall = "FakeIsInCall";
        public const string BundleKey_CallerName = "CallerName";
        public const string BundleKey_SuspendRendezvousService = "SuspendRendezvousService";


        /// <summary>
        /// Original: C# VoIP app
        /// </summary>
        public const string CALL_RESPONSE_ACTION_KEY = "CallResponseAction";

        /// <summary>
        /// Action values that tell an incoming call notification what the user chose: accept,
        /// reject or hang up.
        /// </summary>
        public const string CALL_ACCEPT_ACTION = "CallAcceptAction";
        public const string CALL_REJECT_ACTION = "CallRejectAction";
        public const string CALL_HANG_UP = "CallHangUp";
        /// <summary>
        /// The string value differs from the constant name; it must stay as it is to match extras
        /// already sent.
        /// </summary>
        public const string LiveAssistanceChatNotificationIntentExtra = "LiveAssistanceChatlNotificationIntentExtra";
    }
}
