/*
 * Lists the signal data channels; Chat and Unknown carry the same values as ChatMessage and
 * Undefined.
 */
namespace Gandalf.OpenTok.SignalProtocol
{
    public enum DataChannel
    {
        Undefined,
        HandShakeInfo,
        ChatMessage,
        CommandRq,
        CommandRs,
        ActionInfoMessage,
        RemoteFittingData,
        DS,
        Pairing,
        // The Android views' names for these.
        Chat = ChatMessage,
        Unknown = Undefined
    }
}
