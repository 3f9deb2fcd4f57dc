/*
 * Wraps an OpenTok Publisher created on the application context. It exposes the publisher's audio
 * and video flags and its view as VideoStream, and it passes on camera switching. The publisher's
 * StreamCreated is raised again as the interface's event, with empty arguments. Dispose unhooks
 * the handler and destroys the publisher, so the wrapper is not usable afterwards.
 */
using System;
using Com.Opentok.Android;
using Gandalf.OpenTok.EventsArgs;

namespace Gandalf.Droid
{
    /// <summary>
    /// This phone's camera and microphone in a live session; its view shows the own video.
    /// </summary>
    public class OpenTokPublisher : IPublisher
    {
        public OpenTokPublisher()
        {
            Publisher = new Publisher(Android.App.Application.Context);
            Publisher.StreamCreated += OnStreamCreated;
        }

        public Publisher Publisher { get; }

        public bool PublishAudio
        {
            get => Publisher.PublishAudio;
            set => Publisher.PublishAudio = value;
        }

        public bool PublishVideo
        {
            get => Publisher.PublishVideo;
            set => Publisher.PublishVideo = value;
        }

        /// <summary>
        /// Typed as object for the shared interface; on this platform it holds the publisher's
        /// Android view.
        /// </summary>
        public object VideoStream => Publisher.View;

        public event EventHandler<PublisherStreamCreatedEventArgs> StreamCreated;

        public void CycleCamera()
        {
            Publisher.CycleCamera();
        }

        public void Dispose()
        {
            Publisher.StreamCreated -= OnStreamCreated;
            Publisher.Destroy();
        }

        private void OnStreamCreated(object sender, EventArgs e)
        {
            StreamCreated?.Invoke(this, new PublisherStreamCreatedEventArgs());
        }
    }
}
