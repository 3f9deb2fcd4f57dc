/*
 * Routes signal traffic through the UITestSignalManager singleton rather than the OpenTok session,
 * which the constructor only logs. An outgoing Signal call parses the channel name and decodes the
 * base64 chat payload, then hands only the text to the manager. A message coming in from the
 * manager is wrapped as a ChatMessage, serialized to JSON, base64-encoded and raised through
 * OnSignal. The constructor subscribes to OnNewMessage, and only Dispose(true) removes that
 * subscription.
 */
using System;
using Common.Logging;
using Gandalf.Droid;
using Gandalf.Classes;
using Gandalf.OpenTok.SignalProtocol;
using MvvmCross.Platform;
using Com.Opentok.Android;
using Gandalf.OpenTok.EventsArgs;
using System.Diagnostics;

namespace Gandalf.Droid
{
    public class DroidDemoSignalSender: ISignalSender
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<DroidDemoSignalSender>();

        internal UITestSignalManager SignalManager;

        public DroidDemoSignalSender(Com.Opentok.Android.Session session)
        {
            logger.Trace("DroidDemoSignalSender() session: {0}", session);
            // The manager comes from the container as a singleton, so this sender attaches to the
            // same shared OnNewMessage event.
            SignalManager = Mvx.GetSingleton<UITestSignalManager>();
            SignalManager.OnNewMessage += NewMessage;
        }

        public event EventHandler<SignalSenderEventArgs> OnSignal;

        public void Signal(string dataChannel, string message)
        {
            var channel = DataChannel.Unknown;
            try
            {
                // Enum.Parse is case-sensitive and throws on a name that DataChannel does not
                // define; the catch logs it and drops the signal without raising anything.
                channel = (DataChannel)Enum.Parse(typeof(DataChannel), dataChannel);
            }
            catch(Exception ex)
            {
                logger.Error(ex, "Unknown Data Channel '{0}'",dataChannel);
                return;
            }

            if(channel == DataChannel.Chat)
            {
                // The payload arrives as base64 and is turned back into a string before it is
                // deserialized; the cast expects the Chat deserializer to return a ChatMessage.
                var msg = (ChatMessage)BaseSignalDeserializer.DeserializeSignal(DataChannel.Chat, MessageCentral.Base64ToString(message));
                logger.Trace("Chat sender   : {0}", msg.Sender);
                logger.Trace("Chat timestamp: {0}", msg.Timestamp);
                logger.Trace("Chat message  : {0}", msg.Message);

                // Sender and timestamp are only logged; just the message text reaches the manager.
                SignalManager.AppSendChatMessage(msg.Message);
                return;
            }

            logger.Warn("Data Channel '{0}' not implemented yet.....", channel.ToString());
        }

        bool disposedValue = false;

        /// <summary>
        /// The disposedValue guard turns repeat calls into no-ops, and the event is unsubscribed
        /// only on the disposing path, because a finalizer must not touch other managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    SignalManager.OnNewMessage -= NewMessage;
                    SignalManager = null;
                }

                disposedValue = true;
            }
        }

        ~DroidDemoSignalSender()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose, finalization is suppressed, so the finalizer's
            // Dispose(false) never runs.
            GC.SuppressFinalize(this);
        }

        private void NewMessage(DataChannel channel, string message)
        {
            logger.Trace("Message '{0}' received on channel '{1}'", message, channel.ToString());

            BaseSignal signal = null;
            if(channel == DataChannel.Chat)
            {  
                // Every incoming chat is wrapped with the same fixed sender string, whatever
                // produced it.
                signal = new ChatMessage("fsw", message);
            }
            else
            {
                logger.Trace("Data Channel '{0}' not implemented yet.....", channel.ToString());
                return;            
            }

            // Uses the same encoding that Signal undoes: JSON, then base64, tagged with the enum
            // name so the receiver can parse the channel back.
            OnSignal?.Invoke(this, new SignalSenderEventArgs()
            {
                Tag = channel.ToString(),
                Data = MessageCentral.StringToBase64(signal.ToJson())
            });
        }
    }
}
