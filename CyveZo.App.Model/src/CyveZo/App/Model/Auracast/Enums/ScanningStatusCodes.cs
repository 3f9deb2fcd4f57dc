/*
 * Byte scanning status codes. 0x00 means scanning started, 0x01 to 0x05 name ways scanning ended,
 * and 0x06 to 0x08 name reasons it did not start. Undefined is 0xFF, so the default zero value is
 * ScanningStarted.
 */
namespace Model.Auracast.Enums
{
    public enum ScanningStatusCodes : byte
    {
        ScanningStarted                     = 0x00,
        ScanningStoppedByApp                = 0x01,
        ScanningStoppedByHi                 = 0x02,
        ScanningInterruptedByPhoneCall      = 0x03,
        ScanningStoppedByTimeout            = 0x04,
        MaxBroadcastersDetected             = 0x05,
        ScanningNotStartedStreaming         = 0x06,
        ScanningNotStartedPhoneStreaming    = 0x07,
        ScanningNotStartedBatteryLow        = 0x08,

        Undefined                           = 0xFF
    }
}
