/*
 * Turns a tag string into a DataChannel or CommandType member by its enum name. Enum.TryParse also
 * accepts a number, even one that names no member.
 */
using System;

namespace Gandalf.OpenTok.SignalProtocol
{
    public static class DataChannelExtension
    {
        public static DataChannel DataChannelFromString(string dataChannelTag)
        {
            var dataChannel = DataChannel.Undefined;
            Enum.TryParse(dataChannelTag, out dataChannel);

            return dataChannel;
        }

        public static CommandType CommandTypeFromString(string dataChannelTag)
        {
            // A null or unknown tag gives NoCommand.
            if (!Enum.TryParse(dataChannelTag, out CommandType commandType))
            {
                commandType = CommandType.NoCommand;
            }

            return commandType;
        }
    }
}
