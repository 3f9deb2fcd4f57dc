/*
 * Picks the connection method a device maker needs: "huawei" in any letter case gets Direct; any
 * other or null manufacturer keeps the default ConnectionMethod.
 */
namespace Model.MobileDevice
{
    public class MobileDeviceManager : IMobileDeviceCapabilities 
    {
        private const string Huawei = "huawei";

        public MobileDeviceManager(string manufacturer)
        {
            if(manufacturer == null)
            {
                return;
            }

            if (manufacturer.ToLowerInvariant().Equals(Huawei))
                RequiredConnectionMethod = ConnectionMethod.Direct;
        }

        public ConnectionMethod RequiredConnectionMethod { get; }
    }
}
