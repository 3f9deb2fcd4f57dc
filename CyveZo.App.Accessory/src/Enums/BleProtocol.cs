/*
 * Transport choice passed to a firmware update's Start method.
 */
namespace CyveZo.App.Accessory.Enums
{
    public enum BleProtocol
    {
        GATT,
        L2CAP
    }
}
