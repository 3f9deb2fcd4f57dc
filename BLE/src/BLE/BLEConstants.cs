namespace BLE
{
    /// <summary>
    /// Advertising data type codes, as found in the type byte of each advertisement piece.
    /// </summary>
    public class BLEConstants
    {
        public const int FLAGS = 0x01; // Flags
        public const int COMPLETE_16_BIT_SERVICE_UUIDS = 0x03;
        public const int SHORTENED_LOCAL_NAME = 0x08; // Shortened local name type
        public const int COMPLETE_LOCAL_NAME = 0x09;
        public const int COMPLETE_128_BIT_SERVICE_UUIDS = 0x07;
        public const int SHORTENED_128_BIT_SERVICE_UUIDS = 0x06;

        public const int SHORTENED_16_BIT_SERVICE_UUIDS = 0x02; // Incomplete list of 16-bit UUIDs
        public const int SHORTENED_32_BIT_SERVICE_UUIDS = 0x04; // Incomplete list of 32-bit UUIDs
        public const int COMPLETE_32_BIT_SERVICE_UUIDS = 0x05; // Complete list of 32-bit UUIDs
        public const int MANUFACTURE_SPECIFIC = 0xFF;
    }
}
