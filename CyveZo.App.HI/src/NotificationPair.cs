/*
 * Plain holder pairing a name and handle with value bytes.
 */
namespace CyveZo.App.HI
{
    class NotificationPair
    {
        public string Name { get; set; }
        public int Handle { get; set; }
        public byte[] Value { get; set; }
    }
}
