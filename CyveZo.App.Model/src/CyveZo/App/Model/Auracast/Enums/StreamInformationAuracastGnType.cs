/*
 * Byte GN type codes for stream information. The values 0xE2, 0xE5 and 0xE6 match the Name, Code
 * and Language values of AuracastGnType.
 */
namespace Model.Auracast.Enums
{
    public enum StreamInformationAuracastGnType : byte
    {
        Undefined   = 0x00,
        Name        = 0xE2,
        Code        = 0xE5,
        Metadata    = 0xE6,
    }
}
