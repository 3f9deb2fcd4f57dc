/*
 * Returns the inherited GetString value unchanged through a device-name accessor.
 */
namespace BLE.HI
{
    public class GenAccDeviceName : StringProperty
    {
        public string GetDeviceName()
        {
            return GetString();
        }
    }
}
