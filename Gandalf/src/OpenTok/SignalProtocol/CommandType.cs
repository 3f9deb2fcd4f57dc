/*
 * Lists remote commands, from none through BLE handover, reboot and keep-alive.
 */
namespace Gandalf.OpenTok.SignalProtocol
{
    public enum CommandType
    {
        NoCommand,
        HandoverBLE,
        VerifyReboot,
        TakeBackBLEConnection,
        KeepAlive,
        RebootHI
    }
}
