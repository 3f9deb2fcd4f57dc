/*
 * Connect with a user token yields a ConnectionResponse. Publish and Subscribe attach a publisher
 * or a subscriber. Two events report the end and stream changes.
 */
using System;
using System.Threading.Tasks;
using Gandalf.OpenTok.EventsArgs;

namespace Gandalf
{
    public interface ISession : IDisposable
    {
        Task<ConnectionResponse> Connect(string userToken);
        void Publish(IPublisher publisher);
        void Subscribe(ISubscriber subscriber);
        void Disconnect();

        event EventHandler ConnectionEnded;
        event EventHandler<SessionStreamStatusEventArgs> StreamStatusChanged;
    }
}
