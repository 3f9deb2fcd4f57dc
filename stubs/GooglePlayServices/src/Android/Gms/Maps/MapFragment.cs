// Stand-in for Google Play services (not served): Android.Gms.Maps.MapFragment, a platform fragment that shows a map.
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Maps
{
    /// <summary>
    /// Its view is a plain frame; its one map is handed to each caller of GetMapAsync on the main
    /// thread.
    /// </summary>
    [Android.Runtime.Register("com/google/android/gms/maps/MapFragment")]
    public class MapFragment : Android.App.Fragment
    {
        private readonly GoogleMap _map = new GoogleMap();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => new FrameLayout(inflater.Context);

        public void GetMapAsync(IOnMapReadyCallback callback) => new Handler(Looper.MainLooper).Post(() => callback.OnMapReady(_map));

        /// <summary>
        /// The map it shows, as the host sees it (its camera, its my-location layer).
        /// </summary>
        public GoogleMap Map => _map;
    }
}
