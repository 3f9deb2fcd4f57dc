/*
 * Exposes the inherited string value as the hardware revision through GetString.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.DevInfo
{
    public class DevInfoHWRevision : StringProperty
    {
        public string GetHardwareRevision()
        {
            return GetString();
        }
    }
}
