// Stand-in for Mono.Android (not served): Android.Bluetooth.LE.ScanRecord, the raw advertisement of a result.
namespace Android.Bluetooth.LE
{
    public sealed class ScanRecord : Java.Lang.Object
    {
        private readonly byte[] _bytes;

        internal ScanRecord(byte[] bytes, int advertiseFlags)
        {
            _bytes = bytes;
            AdvertiseFlags = advertiseFlags;
        }

        /// <summary>
        /// The value of the advertisement's flags field, -1 when it has none.
        /// </summary>
        public int AdvertiseFlags { get; }

        public byte[] GetBytes() => _bytes;
    }
}
