
/*
 * Declares a property type with no members beyond what its base provides.
 */
namespace BLE.HI.GN {
    public class GNClassifierData : PlatformProperty {}
}
