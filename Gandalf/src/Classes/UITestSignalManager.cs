/*
 * Gives UI tests an in-memory channel in two directions. Messages the app sends wait in a FIFO
 * queue until read one at a time. Messages injected for the app go straight to OnNewMessage
 * subscribers as chat messages.
 */
using System.Collections.Generic;
using Common.Logging;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.Classes
{
    public class UITestSignalManager
    {
        public event NewMessage OnNewMessage;

        /// <summary>
        /// The cap is 100 by default. Once it is reached, the new message is dropped, not the
        /// oldest one.
        /// </summary>
        internal int MaxQueueSize = 100;
        internal Queue<string> messages = new Queue<string>();


        static readonly ILogger logger = LogProvider.LogManager.GetLogger<UITestSignalManager>();

        public int AppSendChatMessage(string message)
        {
            if (messages.Count >= MaxQueueSize)
            {
                logger.Warn("Message queue too big - dropping message '{0}'", message);
            }
            else
            {
                messages.Enqueue(message);
            }

            return messages.Count;
        }

        public string HcpGetSentChatMessage()
        {
            if (messages.Count > 0)
            {
                return messages.Dequeue();
            }
            else
            {
                // An empty string stands both for an empty queue and for a dequeued empty message.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns false when no one subscribes, so the message goes nowhere.
        /// </summary>
        public bool HcpSendChatMessage(string message)
        {
            if (OnNewMessage != null)
            {
                OnNewMessage(DataChannel.ChatMessage, message);
                return true;
            }

            return false;
        }
    }
}
