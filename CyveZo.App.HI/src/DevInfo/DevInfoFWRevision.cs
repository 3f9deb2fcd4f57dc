/*
 * Exposes the inherited string value as the firmware revision through GetString.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.DevInfo
{
    public class DevInfoFWRevision : StringProperty
    {
        public string GetFirmwareRevision()
        {
            return GetString();
        }
    }
}
