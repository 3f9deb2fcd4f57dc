/*
 * Wraps an OpenTok Subscriber built on the application context for a stream passed as object; the
 * stream must be an OpenTok Stream, or the constructor's cast throws. It forwards the audio and
 * video subscription flags and exposes the subscriber's view as VideoStream. It maps the
 * subscriber's five events to the interface's events: connected or disconnected, video on or off,
 * and errors as a numeric code with a message. AudioStatusChanged is raised only from the connect
 * handler. Dispose unhooks all five handlers and destroys the subscriber.
 */
using System;
using Com.Opentok.Android;
using Gandalf.OpenTok.EventsArgs;

namespace Gandalf.Droid
{
    /// <summary>
    /// The remote side's stream in a live session; its view shows the remote video. Connection,
    /// video and error changes of the stream are passed on.
    /// </summary>
    public class OpenTokSubscriber : ISubscriber
    {
        public OpenTokSubscriber(object stream)
        {
            Subscriber = new Subscriber(Android.App.Application.Context, (Stream)stream);
            Subscriber.Connected += OnConnected;
            Subscriber.Disconnected += OnDisconnected;
            Subscriber.VideoEnabled += OnVideoEnabled;
            Subscriber.VideoDisabled += OnVideoDisabled;
            Subscriber.Error += OnError;
        }

        public Subscriber Subscriber { get; }

        public bool SubscribeToAudio
        {
            get => Subscriber.SubscribeToAudio;
            set => Subscriber.SubscribeToAudio = value;
        }

        public bool SubscribeToVideo
        {
            get => Subscriber.SubscribeToVideo;
            set => Subscriber.SubscribeToVideo = value;
        }

        /// <summary>
        /// Read from the stream, so it tells whether the remote side sends video, regardless of
        /// SubscribeToVideo.
        /// </summary>
        public bool HasVideo => Subscriber.Stream.HasVideo;

        public object VideoStream => Subscriber.View;

        public event EventHandler<SubscriberConnectionStatusEventArgs> ConnectStatus;
        public event EventHandler<SubscriberVideoStatusEventArgs> VideoStatus;
        public event EventHandler<SubscriberConnectionErrorStatusEventArgs> ConnectErrorStatus;
        public event EventHandler<SubscriberAudioStatusEventArgs> AudioStatusChanged;

        public void Dispose()
        {
            Subscriber.Connected -= OnConnected;
            Subscriber.Disconnected -= OnDisconnected;
            Subscriber.VideoEnabled -= OnVideoEnabled;
            Subscriber.VideoDisabled -= OnVideoDisabled;
            Subscriber.Error -= OnError;
            Subscriber.Destroy();
        }

        private void OnConnected(object sender, EventArgs e)
        {
            // The connection status is raised before the audio status, so listeners see the
            // connected state first.
            ConnectStatus?.Invoke(this, new SubscriberConnectionStatusEventArgs(true));
            // The remote audio plays from the moment the stream is connected, if the stream carries any.
            AudioStatusChanged?.Invoke(this, new SubscriberAudioStatusEventArgs(Subscriber.Stream.HasAudio ? AudioStatus.DefinitelyUnmuted : AudioStatus.Unknown));
        }

        private void OnDisconnected(object sender, EventArgs e)
        {
            ConnectStatus?.Invoke(this, new SubscriberConnectionStatusEventArgs(false));
        }

        private void OnVideoEnabled(object sender, EventArgs e)
        {
            VideoStatus?.Invoke(this, new SubscriberVideoStatusEventArgs(true));
        }

        private void OnVideoDisabled(object sender, EventArgs e)
        {
            VideoStatus?.Invoke(this, new SubscriberVideoStatusEventArgs(false));
        }

        private void OnError(object sender, Session.ErrorEventArgs e)
        {
            // The error code is cast to int, so listeners get its numeric value together with the
            // message.
            ConnectErrorStatus?.Invoke(this, new SubscriberConnectionErrorStatusEventArgs((int)e.Error.Code, e.Error.Message));
        }
    }
}
