/*
 * PlatformProperty subclass that adds no members; all its behaviour is inherited.
 */
namespace BLE.HI.DFU
{
    public class DFUCertificateWrt : PlatformProperty
    {
    }
}
