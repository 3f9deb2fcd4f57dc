/*
 * Carries one text message that arrived on a remote channel to its handlers.
 */
using System;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts
{
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }
}
