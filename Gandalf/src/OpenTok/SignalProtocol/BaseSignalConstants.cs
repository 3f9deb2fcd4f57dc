/*
 * Holds the three sender names used in signal messages and the protocol version string, 1.0.
 */
using Model;
using Gandalf.ROS;

namespace Gandalf.OpenTok.SignalProtocol
{
    public static class BaseSignalConstants
    {
        public const string SenderName_App = "app";
        public const string SenderName_FSW = "fsw";
        public const string SenderName_Rat = "rat";

        public const string ProtocolVersion = "1.0";
    }
}
