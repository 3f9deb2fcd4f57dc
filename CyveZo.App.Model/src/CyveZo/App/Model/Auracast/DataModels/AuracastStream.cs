/*
 * Holds the fields of one Auracast broadcast stream as plain settable properties, with per-channel
 * data kept apart for the left and right side; nothing here validates the values.
 */
namespace Model.Auracast.DataModels
{
    public class AuracastStream
    {
        public string Name { get; set; }
        public bool IsSupported { get; set; }
        public bool IsEncrypted { get; set; }
        public byte[] BroadcastCode { get; set; }
        public string ProgramInfo { get; set; }
        public string Language { get; set; }
        public string SamplingsFrequency { get; set; }
        public int Rssi { get; set; }
        public byte[] BluetoothAddress { get; set; }
        public AuracastStreamChannel Left { get; set; }
        public AuracastStreamChannel Right { get; set; }
    }
}
