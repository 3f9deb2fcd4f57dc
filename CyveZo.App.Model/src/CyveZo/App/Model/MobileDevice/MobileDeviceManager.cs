/*
 * Chooses a required BLE connection method from the phone manufacturer name: a case-insensitive
 * match on huawei sets Direct, while null or any other name leaves the enum's default value.
 */
using CyveZo.App.BLE;
using CyveZo.App.Model.MobileDevice;

namespace CyveZo.App.Model.MobileDevice
{
    public class MobileDeviceManager : IMobileDeviceCapabilities
    {
        private const string Huawei = "huawei";

        public MobileDeviceManager(string manufacturer)
        {
            if (manufacturer == null)
            {
                return;
            }

            if (manufacturer.ToLowerInvariant().Equals(Huawei))
            {
                this.RequiredConnectionMethod = ConnectionMethod.Direct;
            }
        }

        public ConnectionMethod RequiredConnectionMethod { get; }
    }
}
