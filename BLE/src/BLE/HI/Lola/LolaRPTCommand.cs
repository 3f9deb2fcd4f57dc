/*
 * No members beyond PlatformProperty; reading, writing and notification are inherited.
 */
namespace BLE.HI.Lola
{
    public class LolaRPTCommand : PlatformProperty
    {
    }
}
