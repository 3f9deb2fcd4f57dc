/*
 * Lists command results: success, failure, or no connected hearing instruments.
 */
namespace Gandalf.OpenTok.SignalProtocol
{
    public enum CommandStatusCode
    {
        OK,
        Failed,
        NoConnectedHearingInstruments
    }
}
