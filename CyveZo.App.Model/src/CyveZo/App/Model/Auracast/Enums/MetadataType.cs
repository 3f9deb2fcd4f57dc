/*
 * Byte metadata type codes. Undefined (0x00) is the default value, and no member uses 0x01 or
 * 0x02.
 */
namespace Model.Auracast.Enums
{
    public enum MetadataType : byte
    {
        Undefined                   = 0x00,
        ProgramInfo                 = 0x03,
        Language                    = 0x04,
    }
}
