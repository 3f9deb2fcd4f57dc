/*
 * Declares a void callback type whose only argument is an IHIPlatform.
 */
namespace BLE.HI
{
    public delegate void TustedConnectionLost(IHIPlatform platform);
}
