/*
 * Declares the receiving side of a remote stream: settable audio and video flags, the video typed
 * as object, and four events for connection, video, error and audio status.
 */
using System;
using Gandalf.OpenTok.EventsArgs;

namespace Gandalf
{
    public interface ISubscriber : IDisposable
    {
        bool SubscribeToAudio { get; set; }
        bool SubscribeToVideo { get; set; }

        bool HasVideo { get; }
        object VideoStream { get; }       

        event EventHandler<SubscriberConnectionStatusEventArgs> ConnectStatus;
        event EventHandler<SubscriberVideoStatusEventArgs> VideoStatus;
        event EventHandler<SubscriberConnectionErrorStatusEventArgs> ConnectErrorStatus;
        event EventHandler<SubscriberAudioStatusEventArgs> AudioStatusChanged;
    }
}
