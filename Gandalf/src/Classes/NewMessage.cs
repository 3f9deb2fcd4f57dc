/*
 * Declares a callback that receives a message text with its data channel.
 */
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.Classes
{
    public delegate void NewMessage(DataChannel channel, string message);
}
