// Stand-in for the OpenTok Android SDK binding (not served): a video session service that is never reached.
using System;
using Android.Content;

namespace Com.Opentok.Android
{
    public class OpentokError : Java.Lang.Object
    {
        public enum ErrorCode
        {
            AuthorizationFailure,
            ConnectionFailed,
            SessionConnectionTimeout,
        }

        public OpentokError(ErrorCode errorCode, string message)
        {
            Code = errorCode;
            Message = message;
        }

        public ErrorCode Code { get; }

        public string Message { get; }
    }

    /// <summary>
    /// A session of the video service. The host reaches no video service: connecting reports
    /// ConnectionFailed through Error and the session stays unconnected.
    /// </summary>
    public class Session : Java.Lang.Object
    {
        public Session(Context context, string apiKey, string sessionId)
        {
            ApiKey = apiKey;
            SessionId = sessionId;
        }

        public string ApiKey { get; }

        public string SessionId { get; }

        public event EventHandler<ErrorEventArgs> Error;

        public void Connect(string token)
        {
            Error?.Invoke(this, new ErrorEventArgs(new OpentokError(OpentokError.ErrorCode.ConnectionFailed, "The video service cannot be reached")));
        }

        /// <summary>
        /// Nothing to leave: the session never connected.
        /// </summary>
        public void Disconnect()
        {
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(OpentokError error)
            {
                Error = error;
            }

            public OpentokError Error { get; }
        }
    }

    /// <summary>
    /// The camera and microphone stream of this phone; it is sent only through a connected
    /// session, which the host never has.
    /// </summary>
    public class Publisher : Java.Lang.Object
    {
        public Publisher(Context context)
        {
        }

        public bool PublishAudio { get; set; } = true;

        public bool PublishVideo { get; set; } = true;
    }
}
