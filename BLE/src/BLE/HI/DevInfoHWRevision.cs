/*
 * Returns the inherited GetString value unchanged through a hardware-revision accessor.
 */
namespace BLE.HI
{
    public class DevInfoHWRevision : StringProperty
    {
        public string GetHardwareRevision()
        {
            return GetString();
        }
    }
}
