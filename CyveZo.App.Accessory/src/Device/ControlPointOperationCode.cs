/*
 * Lists control-point operation codes as two-character uppercase hexadecimal strings, one per
 * operation. All fifteen values differ, so each code identifies a single operation; a caller that
 * needs the byte value has to parse the text.
 */
namespace CyveZo.App.Accessory.Device
{
    public class ControlPointOperationCode
    {
        public static string StreamMode => "01";
        public static string SetDeviceName => "03";
        public static string PersistConfiguration => "07";
        public static string RestartDevice => "09";
        public static string GetConfiguration => "0E";
        public static string DeleteBonding => "10";
        public static string ShowFirmwareVersion => "11";
        public static string EncryptionEnabled => "13";
        public static string SetBroadcastCode => "14";
        public static string Volume => "15";
        public static string AudioDelay => "17";
        public static string BondedDevices => "18";
        public static string IsDeviceBonded => "19";
        public static string RequestDisconnect => "1A";
        public static string GetAutomaticStreaming => "1B";
    }
}
