/*
 * Returns the inherited GetString value unchanged through a model-number accessor.
 */
namespace BLE.HI
{
    public class DevInfoModelNumber : StringProperty
    {
        public string GetModelNumber()
        {
            return GetString();
        }
    }
}
