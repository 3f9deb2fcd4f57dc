// Stand-in for Mono.Android (not served): Android.Manifest, the names of the platform's permissions.
namespace Android
{
    public sealed class Manifest
    {
        /// <summary>
        /// Only eight of Android's permission names are defined here.
        /// </summary>
        public sealed class Permission
        {
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AnswerPhoneCalls = "android.permission.ANSWER_PHONE_CALLS";
            public const string BindTelecomConnectionService = "android.permission.BIND_TELECOM_CONNECTION_SERVICE";
            public const string Camera = "android.permission.CAMERA";
            public const string ManageOwnCalls = "android.permission.MANAGE_OWN_CALLS";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
        }
    }
}
