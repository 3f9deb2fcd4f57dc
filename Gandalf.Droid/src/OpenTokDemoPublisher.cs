/*
 * Implements IPublisher with fixed behavior: PublishAudio and PublishVideo always read true and
 * discard writes, CycleCamera and Dispose have no effect, and VideoStream returns the videoView
 * field.
 */
using System;
using Android.Widget;
using Gandalf.OpenTok.EventsArgs;

namespace Gandalf.Droid
{
    public class OpenTokDemoPublisher : IPublisher
    {
        private VideoView videoView;

        public OpenTokDemoPublisher() { }

        public bool PublishAudio { get => true; set { } }

        public bool PublishVideo { get => true; set { } }

        public object VideoStream => videoView;

        public Com.Opentok.Android.Publisher Publisher { get; }

        public event EventHandler<PublisherStreamCreatedEventArgs> StreamCreated;

        public void CycleCamera()
        {
        }

        public void Dispose()
        {
        }
    }
}
