/*
 * Implements ISession with no network connection: Connect reports success at once and, about a
 * second later, an active stream through StreamStatusChanged, while Disconnect only raises
 * ConnectionEnded. Publish, Subscribe and Dispose have no effect.
 */
using System;
using System.Threading.Tasks;
using Com.Opentok.Android;
using Gandalf.Droid;
using Gandalf.OpenTok.EventsArgs;
using MvvmCross.Platform;

namespace Gandalf.Droid
{
    public class OpenTokDemoSession : ISession
    {
        private readonly string ApiKey;
        private readonly string SessionID;
        private readonly TaskCompletionSource<ConnectionResponse> ConnectionCompletionSource;

        public OpenTokDemoSession(string apiKey, string sessionID)
        {
            ApiKey = apiKey;
            SessionID = sessionID;
            ConnectionCompletionSource = new TaskCompletionSource<ConnectionResponse>();
        }

        public Com.Opentok.Android.Session Session { get; private set; }

        public event EventHandler ConnectionEnded;
        public event EventHandler<SessionStreamStatusEventArgs> StreamStatusChanged;

        public Task<ConnectionResponse> Connect(string userToken)
        {
            // The delayed event is raised from a task continuation rather than on the caller's
            // thread, and it fires even if Disconnect is called first; userToken is not used.
            Task.Delay(1000).ContinueWith(t =>
            {
                StreamStatusChanged?.Invoke(this, new SessionStreamStatusEventArgs(true, null));
            });
            // The returned task is already complete, so an awaiting caller resumes before the
            // delayed stream event fires.
            return Task.FromResult(new ConnectionResponse(true, SessionConnectionIssue.None));
        }

        public void Disconnect()
        {
            ConnectionEnded?.Invoke(this, EventArgs.Empty);
        }

        public void Publish(IPublisher publisher)
        {
        }

        public void Subscribe(ISubscriber subscriber)
        {
        }

        public void Dispose()
        {
        }
     }
}
