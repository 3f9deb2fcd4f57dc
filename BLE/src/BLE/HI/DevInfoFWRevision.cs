/*
 * Returns the inherited GetString value unchanged through a firmware-revision accessor.
 */
namespace BLE.HI
{
    public class DevInfoFWRevision : StringProperty
    {
        public string GetFirmwareRevision()
        {
            return GetString();
        }
    }
}
