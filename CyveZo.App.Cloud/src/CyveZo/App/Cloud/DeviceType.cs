/*
 * Enum of device kinds, where Unknown (value zero) is the default.
 */
namespace CyveZo.App.Cloud
{
    public enum DeviceType
    {
        Unknown,
        Phone,
        Tablet
    }
}
