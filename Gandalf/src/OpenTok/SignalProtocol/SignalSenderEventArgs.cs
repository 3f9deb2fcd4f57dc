/*
 * One incoming signal: Tag names the data channel and Data holds the Base64-encoded payload.
 */
using System;

namespace Gandalf.OpenTok.SignalProtocol
{
    public class SignalSenderEventArgs : EventArgs
    {
        public string Tag { get; set; }
        public string Data { get; set; }
        public SignalSenderEventArgs()
        {

        }
    }
}
