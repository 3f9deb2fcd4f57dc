/*
 * Holds the UUID, last fitted ID and firmware revision last sent for one instrument, which
 * DHRManager compares to decide whether to send again.
 */
namespace Gandalf
{
    public class DHRModel
    {
        public string UUID { get; set; }

        public ulong LastFittedID { get; set; }

        public string Firmware { get; set; }
    }
}
