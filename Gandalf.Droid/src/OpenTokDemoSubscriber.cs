/*
 * Implements ISubscriber with fixed answers: SubscribeToAudio, SubscribeToVideo and HasVideo
 * always read true, the setters discard values, and the constructor ignores the stream it
 * receives. VideoStream returns the videoView field, and no code here raises any of the four
 * status events.
 */
using System;
using Android.Widget;
using Gandalf.OpenTok.EventsArgs;
using MvvmCross.Platform;

namespace Gandalf.Droid
{
    public class OpenTokDemoSubscriber : ISubscriber
    {
        private VideoView videoView;
        public OpenTokDemoSubscriber(object stream)
        {
        }

        public bool SubscribeToAudio { get => true; set { } }
        public bool SubscribeToVideo { get => true; set { } }

        public bool HasVideo => true;
        public object VideoStream => videoView;

        public event EventHandler<SubscriberConnectionStatusEventArgs> ConnectStatus;
        public event EventHandler<SubscriberVideoStatusEventArgs> VideoStatus;
        public event EventHandler<SubscriberConnectionErrorStatusEventArgs> ConnectErrorStatus;
        public event EventHandler<SubscriberAudioStatusEventArgs> AudioStatusChanged;

        public void Dispose() { }
    }
}
