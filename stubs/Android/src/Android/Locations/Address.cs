// Stand-in for Mono.Android (not served): Android.Locations.Address, an address of a place.

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
    }
}
