/*
 * Declares a PlatformProperty subtype that adds no members of its own.
 */
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.DFU
{
    public class DFUCertificateWrt : PlatformProperty
    {
    }
}
