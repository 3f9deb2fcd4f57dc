/*
 * Routes signal traffic between one ISignalSender and per-channel receivers. On the way out, Send
 * logs the text, Base64-encodes it and signals it with the channel name as tag. On the way in,
 * OnSignal is logged, then decoded and handed to every receiver subscribed to the channel the tag
 * names. MessageReceiver is the per-channel endpoint: Subscribe registers it and gives it the
 * Central its own Send goes through. Chat messages are reported back as sent right after
 * signalling; for other channels MessageCentral never calls MesseageSuccessfullySent.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Common.Logging;

namespace Gandalf.OpenTok.SignalProtocol
{
    public class MessageReceiver : IMessageReceiver
    {
        public DataChannel DataChannel { get; }
        public IMessageCentral Central { get; set; }

        public event MessageReceiverData OnMessageReceived;
        public event MessageSentData OnMessageSent;

        public MessageReceiver(DataChannel dataChannel)
        {
            this.DataChannel = dataChannel;
        }

        public void MessageReceived(string message)
        {
            OnMessageReceived?.Invoke(message);
        }

        public void Send(string message)
        {
            // Central is null until Subscribe sets it, so sending before subscribing does nothing.
            Central?.Send(this.DataChannel.ToString(), message);
        }

        public void MesseageSuccessfullySent(string message)
        {
            OnMessageSent?.Invoke(message);
        }
    }

    /// <summary>
    /// Communication logger
    /// </summary>
    public class MessageCentral : IMessageCentral, IDisposable
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<MessageCentral>();
        private bool isDisposed;

        private ISignalSender  SignalSender;

        private bool communicationLogEnabled = true;

        /// <summary>
        /// Per-channel receiver lists, read as signals arrive and changed by Subscribe and
        /// Unsubscribe without a lock.
        /// </summary>
        private Dictionary<DataChannel, List<IMessageReceiver>> receivers = new Dictionary<DataChannel, List<IMessageReceiver>>();

        public MessageCentral(ISignalSender signalSender)
        {
            this.SignalSender = signalSender;
            this.SignalSender.OnSignal += this.SignalSender_OnSignal;
        }

        private void SignalSender_OnSignal(object sender, SignalSenderEventArgs e)
        {
            if (communicationLogEnabled)
            {

                // Logging failures, such as a payload that is not valid Base64, are caught here so
                // that routing is still attempted.
                try
                {
                    logger.Debug("\n" + new string('*', 80));
                    logger.Debug(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\nRECEIVED: " + e.Tag);
                    logger.Debug("MESSAGE: {0}", new LogArgumentDeferred(() => Base64ToString(e.Data)));
                    logger.Debug(new string('*', 80) + "\n");
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Exception occured in " + nameof(SignalSender_OnSignal));
                }
            }

            // A signal whose tag maps to a channel with no subscribers is dropped.
            if (this.receivers.TryGetValue(DataChannelExtension.DataChannelFromString(e.Tag), out var receivers))
            {
                // Since there is no lock around the receiver array we'll make a copy
                foreach (var r in receivers.ToArray())
                {
                    // Each receiver gets its own decoded copy of the payload.
                    r.MessageReceived(Base64ToString(e.Data));
                }
            }
        }

        public void Subscribe(IMessageReceiver receiver)
        {
            // Receivers on Undefined are neither stored nor given a Central, so their Send never
            // goes out.
            if (receiver.DataChannel == DataChannel.Undefined)
            {
                return;
            }

            if (!this.receivers.TryGetValue(receiver.DataChannel, out var receivers))
            {
                receivers = new List<IMessageReceiver>();
                this.receivers.Add(receiver.DataChannel, receivers);
            }

            // Subscribing twice keeps a single entry; Central is reassigned either way.
            if (!receivers.Contains(receiver))
                receivers.Add(receiver);

            receiver.Central = this;
        }

        public void Unsubscribe(IMessageReceiver receiver)
        {
            if (this.receivers.TryGetValue(receiver.DataChannel, out var receivers))
            {
                // Central is left set, so an unsubscribed receiver can still send.
                receivers.Remove(receiver);
            }
        }

        public void Send(string dataChannel, string message)
        {
            if (communicationLogEnabled)
            {
                logger.Debug("\n" + new string('*', 80));
                logger.Debug(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\nSENDING: " + dataChannel);
                logger.Debug("MESSAGE: {0}", message);
                logger.Debug(new string('*', 80) + "\n");
            }

            // A null or empty message passes through unencoded, because StringToBase64 returns it
            // unchanged.
            this.SignalSender?.Signal(dataChannel, StringToBase64(message));

            // Here we specifically handle ChatMessages, since they trigger a UI update when they are sent
            // and a message displayed when they are received.
            // For all other message we wait for an acknowledgement that the message was sent correctly

            if (dataChannel == DataChannel.ChatMessage.ToString() && this.receivers.TryGetValue(DataChannelExtension.DataChannelFromString(dataChannel), out var receivers))
            {
                // Since there is no lock around the receiver array we'll make a copy
                foreach (var r in receivers.FindAll(d => d.DataChannel == DataChannel.ChatMessage).ToArray())
                {
                    r.MesseageSuccessfullySent(message);
                }
            }
        }

        public void Send(DataChannel dataChannel, string data)
        {
            this.Send(dataChannel.ToString(), data);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }
        /// <summary>
        /// isDisposed turns repeated calls into no-ops. Only the explicit path disposes the sender
        /// and drops the receiver map; the finalizer only marks the object disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (this.isDisposed) return;
            this.isDisposed = true;
            if (disposing)
            {
                this.SignalSender.Dispose();
                this.SignalSender = null;
                this.receivers = null;
            }
        }
        ~MessageCentral()
        {
            Dispose(false);
        }
        /// <summary>
        /// Example: "hi" becomes the UTF-8 bytes 0x68 0x69 and then "aGk=". Null and empty input
        /// are returned as they are, and any error is rethrown as a plain Exception carrying only
        /// the original message.
        /// </summary>
        public static string StringToBase64(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(str));
            }
            catch (Exception e)
            {
                throw new Exception("StringToBase64 exception: " + e.Message);
            }
        }

        /// <summary>
        /// Reverses StringToBase64, so "aGk=" decodes to "hi", and "" decodes to "". Invalid Base64
        /// or null input fails and is rethrown as a plain Exception.
        /// </summary>
        public static string Base64ToString(string str)
        {
            try
            {
                var decoder = new UTF8Encoding().GetDecoder();
                byte[] decodedByteArray = Convert.FromBase64String(str);
                int charCount = decoder.GetCharCount(decodedByteArray, 0, decodedByteArray.Length);
                char[] decodedCharArray = new char[charCount];
                decoder.GetChars(decodedByteArray, 0, decodedByteArray.Length, decodedCharArray, 0);
                return new String(decodedCharArray);
            }
            catch (Exception e)
            {
                throw new Exception("Base64ToString exception: " + e.Message);
            }
        }
    }
}
