using System;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts
{
    /// <summary>
    /// A text channel to the remote fitting software: messages to it are sent, messages from it
    /// arrive as DataReceived.
    /// </summary>
    public interface IRemoteChannel
    {
        string ChannelType { get; }

        event EventHandler<DataReceivedEventArgs> DataReceived;

        Task SendAsync(string data);
    }
}
