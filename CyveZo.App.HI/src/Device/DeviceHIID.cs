/*
 * Exposes the inherited network ID value as the device HI ID.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.Device
{
    public class DeviceHIID : NetworkIDProperty
    {
        public string GetDeviceHIID()
        {
            return GetNetworkID();
        }
    }
}
