// Stand-in for the OpenTok Android SDK binding (not served): a video session service that is never reached.
using System;
using Android.Content;
using Android.Views;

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
    /// ConnectionFailed through Error and the session stays unconnected, so it receives no
    /// stream or signal, and publishing, subscribing and signalling send nothing.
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

        // The session never connects, so it never tells of a connection, a stream or a signal.
        public event EventHandler Connected { add { } remove { } }

        public event EventHandler Disconnected { add { } remove { } }

        public event EventHandler<StreamEventArgs> StreamReceived { add { } remove { } }

        public event EventHandler<StreamEventArgs> StreamDropped { add { } remove { } }

        public event EventHandler<SignalEventArgs> Signal { add { } remove { } }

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

        public void Publish(Publisher publisher)
        {
        }

        public void Unpublish(Publisher publisher)
        {
        }

        public void Subscribe(Subscriber subscriber)
        {
        }

        public void Unsubscribe(Subscriber subscriber)
        {
        }

        public void SendSignal(string type, string data)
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

        public class StreamEventArgs : EventArgs
        {
            public StreamEventArgs(Stream stream)
            {
                Stream = stream;
            }

            public Stream Stream { get; }
        }

        public class SignalEventArgs : EventArgs
        {
            public SignalEventArgs(string type, string data)
            {
                Type = type;
                Data = data;
            }

            public string Type { get; }

            public string Data { get; }
        }
    }

    /// <summary>
    /// A stream of another party in a session.
    /// </summary>
    public class Stream : Java.Lang.Object
    {
        public Stream(string streamId, bool hasAudio, bool hasVideo)
        {
            StreamId = streamId;
            HasAudio = hasAudio;
            HasVideo = hasVideo;
        }

        public string StreamId { get; }

        public bool HasAudio { get; }

        public bool HasVideo { get; }
    }

    /// <summary>
    /// The camera and microphone stream of this phone, shown in its own view; it is sent only
    /// through a connected session, which the host never has, so its stream is never created.
    /// </summary>
    public class Publisher : Java.Lang.Object
    {
        public Publisher(Context context)
        {
            View = new View(context);
        }

        public bool PublishAudio { get; set; } = true;

        public bool PublishVideo { get; set; } = true;

        public View View { get; }

        // Its stream is never created (see above).
        public event EventHandler StreamCreated { add { } remove { } }

        /// <summary>
        /// The host has no camera to switch to.
        /// </summary>
        public void CycleCamera()
        {
        }

        public void Destroy()
        {
        }
    }

    /// <summary>
    /// Receives a stream of a session into its own view; streams come only through a connected
    /// session, which the host never has.
    /// </summary>
    public class Subscriber : Java.Lang.Object
    {
        public Subscriber(Context context, Stream stream)
        {
            Stream = stream;
            View = new View(context);
        }

        public Stream Stream { get; }

        public bool SubscribeToAudio { get; set; } = true;

        public bool SubscribeToVideo { get; set; } = true;

        public View View { get; }

        // No stream ever comes (see above), so a subscriber never connects or errs.
        public event EventHandler Connected { add { } remove { } }

        public event EventHandler Disconnected { add { } remove { } }

        public event EventHandler VideoEnabled { add { } remove { } }

        public event EventHandler VideoDisabled { add { } remove { } }

        public event EventHandler<Session.ErrorEventArgs> Error { add { } remove { } }

        public void Destroy()
        {
        }
    }
}
