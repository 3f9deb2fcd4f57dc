/*
 * Declares a disposable hub that receivers subscribe to and unsubscribe from, sending data by
 * string tag or by data channel.
 */
using System;

namespace Gandalf.OpenTok.SignalProtocol
{
    public interface IMessageCentral : IDisposable
    {
        void Subscribe(IMessageReceiver receiver);
        void Unsubscribe(IMessageReceiver receiver);
        void Send(string tag, string data);
        void Send(DataChannel dataChannel, string data);
    }
}
