// Stand-in for Mono.Android (not served): Android.Locations.Geocoder, turns places into addresses.

namespace Android.Locations
{
    public class Geocoder : Java.Lang.Object
    {
    }
}
