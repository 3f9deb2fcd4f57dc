/*
 * Byte-sized Auracast opcodes. The values are explicit and leave gaps (0x03, 0x04, 0x08 and 0x0B
 * to 0x0F), so each member must keep its exact number when cast to or from a byte.
 */
namespace Model.Auracast.Enums
{
    public enum AuracastOpcode : byte
    {
        StartStream                 = 0x02,
        StopStream                  = 0x05,
        StartScan                   = 0x06,
        StopScan                    = 0x07,
        SupportedFeatures           = 0x09,
        StreamingInfo               = 0x0A,
        FoundSource                 = 0x10,
        ScanningStatus              = 0x11,
        StreamingStatus             = 0x12,
    }

}
