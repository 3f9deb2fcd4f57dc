/*
 * Builds the OpenTok publisher, session, subscriber and signal sender objects used for calls,
 * switching each to its demo counterpart when LoopTesting is set.
 */
using Com.Opentok.Android;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.Droid
{
    public class OpenTokDroidFactory : IWebRTCFactory
    {
        /// <summary>
        /// Read on every create call, so changing it affects only objects created afterwards.
        /// </summary>
        public bool LoopTesting { get; set; }
        private readonly bool DisableDemo = true;
        private readonly Model.IHearingModel hearingModel;

        public OpenTokDroidFactory(Model.IHearingModel hearingModel)
        {
            this.hearingModel = hearingModel;
        }

        public IPublisher CreatePublisher()
        {
            return !LoopTesting ? (IPublisher)new OpenTokPublisher() : new OpenTokDemoPublisher();
        }

        public ISession CreateSession(string apiKey, string sessionID)
        {
            if (LoopTesting)
            {
                return new OpenTokDemoSession(apiKey, sessionID);
            }

            return new OpenTokSession(apiKey, sessionID);
        }

        public ISubscriber CreateSubscriber(object stream)
        {
            if (LoopTesting)
            {
                return new OpenTokDemoSubscriber(stream);
            }

            return new OpenTokSubscriber(stream);
        }

        public Gandalf.OpenTok.SignalProtocol.ISignalSender CreateSignalSender(ISession session)
        {
            if (LoopTesting)
            {
                return new DroidDemoSignalSender(null);
            }

            // The cast requires a session made by this factory with LoopTesting off; a demo
            // session here throws InvalidCastException.
            return new DroidSignalSender(((OpenTokSession)session).Session);
        }

        /// <summary>
        /// Callers holding an IWebRTCFactory reach this explicit implementation instead of the
        /// public method, with the same LoopTesting choice and the same cast.
        /// </summary>
        Gandalf.OpenTok.SignalProtocol.ISignalSender IWebRTCFactory.CreateSignalSender(ISession session)
        {
            return !LoopTesting ? (Gandalf.OpenTok.SignalProtocol.ISignalSender)new DroidSignalSender(((OpenTokSession)session).Session) : new DroidDemoSignalSender(null);
        }
    }
}
