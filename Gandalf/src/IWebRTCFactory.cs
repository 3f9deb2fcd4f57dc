/*
 * Creates sessions, publishers, subscribers for a given stream, and signal senders bound to a
 * session. LoopTesting is settable.
 */
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf
{
   
    public interface IWebRTCFactory
    {
        bool LoopTesting { get; set; }


        ISession CreateSession(string apiKey, string sessionID);


        IPublisher CreatePublisher();


        ISubscriber CreateSubscriber(object stream);

        ISignalSender CreateSignalSender(ISession session);
    }
}
