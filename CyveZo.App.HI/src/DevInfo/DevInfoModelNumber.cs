/*
 * Exposes the inherited string value as the model number through GetString.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.DevInfo
{
    public class DevInfoModelNumber : StringProperty
    {
        public string GetModelNumber()
        {
            return GetString();
        }
    }
}
