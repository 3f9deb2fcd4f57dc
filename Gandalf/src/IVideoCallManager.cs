/*
 * Declares how a call is run through one object. InitNewSession returns a ConnectionResponse for
 * given SessionIDs. Five settable flags turn audio and video publishing and subscription on or
 * off. Action events report session, stream, error and audio changes.
 */
using System;
using System.Threading.Tasks;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf
{
    public interface IVideoCallManager
    {
        event Action OnSessionEnded;
        event Action OnPublishStarted;
        event Action<object> OnLocaleStreamCreated;
        event Action<object> OnRemoteStreamCreated;
        event Action OnLocaleStreamDestroyed;
        event Action OnRemoteStreamDestroyed;
        /// <summary>
        /// Each connection error change comes with an int and a string.
        /// </summary>
        event Action<int, string> OnConnectionErrorStatusChanged;
        event Action OnVideoSubscriptionChanged;
        event Action<AudioStatus> OnSubscriberAudioStatusChanged;

        IMessageCentral MessageCentral { get; }

        IWebRTCFactory WebRTCFactory { get; set; }

        bool IsVideoPublishingEnabled { get; set; }
        bool IsAudioPublishingEnabled { get; set; }
        bool IsVideoSubscriptionEnabled { get; set; }
        bool IsAudioSubscriptionEnabled { get; set; }
        bool IsSubscriberVideoEnabled { get; set; }

        Task<ConnectionResponse> InitNewSession(SessionIDs sessionIDs);

        void EndSession();
        void PublishWhenConnected();
    }
}
