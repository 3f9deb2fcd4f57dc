/*
 * Declares the sending side: settable audio and video flags, a camera switch, the video as object
 * and a stream-created event.
 */
using System;
using Gandalf.OpenTok.EventsArgs;

namespace Gandalf
{
    public interface IPublisher : IDisposable
    {
        bool PublishAudio { get; set; }
        bool PublishVideo { get; set; }

        object VideoStream { get; }

        void CycleCamera();

        event EventHandler<PublisherStreamCreatedEventArgs> StreamCreated;
    }
}
