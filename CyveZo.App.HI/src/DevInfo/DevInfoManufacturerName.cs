/*
 * Exposes the inherited string value as the manufacturer name through GetString.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.DevInfo
{
    public class DevInfoManufacturerName : StringProperty
    {
        public string GetManufacturerName()
        {
            return GetString();
        }
    }
}
