/*
 * Returns the inherited GetString value unchanged through a manufacturer-name accessor.
 */
namespace BLE.HI
{
    public class DevInfoManufacturerName : StringProperty
    {
        public string GetManufacturerName()
        {
            return GetString();
        }
    }
}
