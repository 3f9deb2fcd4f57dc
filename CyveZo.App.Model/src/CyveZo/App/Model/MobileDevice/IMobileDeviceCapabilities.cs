/*
 * Reports the connection method the mobile device requires. Auto is 0, which is also the default
 * value.
 */
namespace Model.MobileDevice
{
    public enum ConnectionMethod
    {
        Auto,
        Direct
    }

    public interface IMobileDeviceCapabilities
    {
        ConnectionMethod RequiredConnectionMethod { get; }
    }
}
