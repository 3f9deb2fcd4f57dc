/*
 * Wraps an OpenTok Session created on the application context and turns its callback events into a
 * Task-based Connect plus two events. The constructor hooks five session events, and Dispose
 * unhooks the same five without disconnecting. Connect stores a fresh TaskCompletionSource that
 * the Connected and Error handlers settle. Publish and Subscribe cast to this file's OpenTok
 * wrappers, so only those implementations may be passed.
 */
using System;
using System.Threading.Tasks;
using Com.Opentok.Android;
using Gandalf.OpenTok.EventsArgs;

namespace Gandalf.Droid
{
    /// <summary>
    /// A live video session. Connect completes when the service reports the connection, or with
    /// the mapped issue of the first error before that; streams arriving and leaving are reported
    /// through StreamStatusChanged, a disconnection through ConnectionEnded.
    /// </summary>
    public class OpenTokSession : ISession
    {
        /// <summary>
        /// Null until Connect is first called; each call replaces it, so only the task of the
        /// latest call is settled by the handlers.
        /// </summary>
        private TaskCompletionSource<ConnectionResponse> _connection;

        public OpenTokSession(string apiKey, string sessionID)
        {
            Session = new Session(Android.App.Application.Context, apiKey, sessionID);
            Session.Connected += OnConnected;
            Session.Disconnected += OnDisconnected;
            Session.Error += OnError;
            Session.StreamReceived += OnStreamReceived;
            Session.StreamDropped += OnStreamDropped;
        }

        public Session Session { get; }

        public event EventHandler ConnectionEnded;
        public event EventHandler<SessionStreamStatusEventArgs> StreamStatusChanged;

        public Task<ConnectionResponse> Connect(string userToken)
        {
            _connection = new TaskCompletionSource<ConnectionResponse>();
            var connection = _connection.Task;
            Session.Connect(userToken);
            return connection;
        }

        public void Publish(IPublisher publisher)
        {
            // Throws InvalidCastException for any IPublisher other than OpenTokPublisher;
            // Subscribe below does the same for OpenTokSubscriber.
            Session.Publish(((OpenTokPublisher)publisher).Publisher);
        }

        public void Subscribe(ISubscriber subscriber)
        {
            Session.Subscribe(((OpenTokSubscriber)subscriber).Subscriber);
        }

        public void Disconnect()
        {
            Session.Disconnect();
        }

        public void Dispose()
        {
            Session.Connected -= OnConnected;
            Session.Disconnected -= OnDisconnected;
            Session.Error -= OnError;
            Session.StreamReceived -= OnStreamReceived;
            Session.StreamDropped -= OnStreamDropped;
        }

        private void OnConnected(object sender, EventArgs e)
        {
            // TrySetResult leaves an already settled task unchanged, and the null check covers a
            // Connected event that arrives before any Connect call.
            _connection?.TrySetResult(new ConnectionResponse(true, SessionConnectionIssue.None));
        }

        private void OnDisconnected(object sender, EventArgs e)
        {
            ConnectionEnded?.Invoke(this, EventArgs.Empty);
        }

        private void OnError(object sender, Session.ErrorEventArgs e)
        {
            // An error before the connection fails the connect; one after it ends the session.
            if (_connection != null && !_connection.Task.IsCompleted)
            {
                // Example: an error during Connect completes its task with false and the issue the
                // mapper gives for the error code; the same error after Connected instead falls
                // through and raises ConnectionEnded.
                _connection.TrySetResult(new ConnectionResponse(false, OpenTokSessionErrorCodeMapper.GetMap(e.Error.Code)));
                return;
            }

            // Also reached when Connect was never called, because _connection is then null.
            ConnectionEnded?.Invoke(this, EventArgs.Empty);
        }

        private void OnStreamReceived(object sender, Session.StreamEventArgs e)
        {
            StreamStatusChanged?.Invoke(this, new SessionStreamStatusEventArgs(true, e.Stream));
        }

        private void OnStreamDropped(object sender, Session.StreamEventArgs e)
        {
            StreamStatusChanged?.Invoke(this, new SessionStreamStatusEventArgs(false, e.Stream));
        }
    }
}
