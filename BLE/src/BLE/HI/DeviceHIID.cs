/*
 * Returns the inherited GetNetworkID value unchanged through an HIID accessor.
 */
namespace BLE.HI
{
    public class DeviceHIID : NetworkIDProperty
    {
        public string GetDeviceHIID()
        {
            return GetNetworkID();
        }
    }
}
