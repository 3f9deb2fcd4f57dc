/*
 * Returns the cached data only when it is exactly two bytes long, and null otherwise.
 */
namespace BLE.HI.GN
{
    public class GNMediaType : PlatformProperty
    {
        public byte[] GetMediaType()
        {
            if (Data != null && Data.Length == 2)
            {
                return Data;
            }
            return null;
        }
    }
}
