/*
 * Byte codes for codec configuration types. Undefined is 0x00, which is also the default value.
 */
namespace Model.Auracast.Enums
{
    public enum CodecConfigurationType : byte
    {
        Undefined                   = 0x00,
        SamplingsFrequency          = 0x01,
        FrameDuration               = 0x02,
        AudioChannelAllocation      = 0x03,
    }
}
