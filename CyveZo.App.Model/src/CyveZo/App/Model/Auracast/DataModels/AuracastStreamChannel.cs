/*
 * Wraps the raw BLE bytes for one channel of an Auracast stream.
 */
namespace Model.Auracast.DataModels
{
    public class AuracastStreamChannel
    {
        public byte[] BleData { get; set; }
    }
}
