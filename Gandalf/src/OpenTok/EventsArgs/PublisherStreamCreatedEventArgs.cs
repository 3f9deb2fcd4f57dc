/*
 * Event argument types for video session events. Each keeps read-only values that are set once in
 * its constructor.
 */
using System;

namespace Gandalf.OpenTok.EventsArgs
{
    /// <summary>
    /// Carries no data. Raising it only signals that the publisher's stream was created.
    /// </summary>
    public class PublisherStreamCreatedEventArgs : EventArgs
    {
        public PublisherStreamCreatedEventArgs()
        {

        }
    }

    public class SubscriberVideoStatusEventArgs : EventArgs
    {
        public bool IsVideoEnabled { get; }
        public SubscriberVideoStatusEventArgs(bool isVideoEnabled)
        {
            IsVideoEnabled = isVideoEnabled;
        }
    }

    public class SessionStreamStatusEventArgs : EventArgs
    {
        public bool DidReceiveStream { get; }
        /// <summary>
        /// Typed as object, so a receiver has to cast it to whatever type the raiser supplied.
        /// </summary>
        public object RemoteStream { get; }
        public SessionStreamStatusEventArgs(bool didReceiveStream, object remoteStream)
        {
            DidReceiveStream = didReceiveStream;
            RemoteStream = remoteStream;
        }
    }

    public class SessionConnectionStatusEventArgs : EventArgs
    {
        public bool IsConnected { get; }
        public SessionConnectionStatusEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }

    public class SubscriberConnectionStatusEventArgs : EventArgs
    {
        public bool IsConnected { get; }
        public SubscriberConnectionStatusEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }

    /// <summary>
    /// Pairs a numeric error code with its message. Neither value is checked here, and the message
    /// may be null.
    /// </summary>
    public class SubscriberConnectionErrorStatusEventArgs : EventArgs
    {
        public int ErrorCode { get; }
        public string ErrorMessage { get; }
        public SubscriberConnectionErrorStatusEventArgs(int errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Wraps one AudioStatus value, so handlers receive the whole status rather than a single flag.
    /// </summary>
    public class SubscriberAudioStatusEventArgs : EventArgs
    {
        public AudioStatus AudioStatus { get; }
        public SubscriberAudioStatusEventArgs(AudioStatus audioStatus)
        {
            AudioStatus = audioStatus;
        }
    }
}
