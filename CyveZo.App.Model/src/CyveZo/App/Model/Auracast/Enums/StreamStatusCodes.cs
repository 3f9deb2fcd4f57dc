/*
 * Byte streaming status codes that start at 0x01. No member has the value 0, so the default value
 * has no name, and Undefined is 0xFF.
 */
namespace Model.Auracast.Enums
{
    public enum StreamStatusCodes : byte
    {
        NotStreaming                = 0x01,
        SyncLost                    = 0x02,
        SyncFailed                  = 0x03,
        BadBroadcastCode            = 0x04,
        SuspendedByHigherPriority   = 0x05,

        Undefined                   = 0xFF
    }
}
