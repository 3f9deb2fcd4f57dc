// Stand-in for Mono.Android (not served): Android.OS.ParcelUuid, a UUID an intent can carry.
using Java.Util;

namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
        public ParcelUuid(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }
    }
}
