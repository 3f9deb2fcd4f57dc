// Stand-in for Mono.Android (not served): Android.Locations.Geocoder, turns places into addresses.
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Locations
{
    /// <summary>
    /// The host has no geocoding service, so a place has no known address.
    /// </summary>
    public sealed class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context)
        {
        }

        public static bool IsPresent => false;

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
            Task.FromResult<IList<Address>>(new List<Address>());
    }
}
