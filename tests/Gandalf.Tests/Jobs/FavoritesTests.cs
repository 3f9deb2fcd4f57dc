using System.Linq;
using System.Threading.Tasks;
using Gandalf.Favorites;
using Gandalf.Tests.App;
using MvvmCross.Platform;
using Xunit;
using Xunit.Abstractions;

namespace Gandalf.Tests.Jobs
{
    [Collection(AppCollection.Name)]
    public class FavoritesTests
    {
        private readonly ITestOutputHelper _output;

        public FavoritesTests(ITestOutputHelper output) => _output = output;

        [Fact]
        public async Task AFavoriteSavedWithItsLocationIsActivatedOnComingBackThere()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            AndroidHostLocation(55.6761, 12.5683);
            phone.Touch(await phone.WaitFor(() => phone.Host.TopActivity.FindViewById(Gandalf.Droid.Resource.Id.HomeDragButton)));
            await phone.Tap("Add");
            phone.Touch(await phone.WaitFor(() => phone.Host.TopActivity.FindViewById(Gandalf.Droid.Resource.Id.locationSwitch)));
            await phone.Tap("OK");
            await phone.Tap("Save");
            var favorites = Mvx.GetSingleton<FavoriteManager>();
            var favorite = await phone.WaitFor(() => favorites.Favorites.FirstOrDefault());
            _output.WriteLine($"fav {favorite.FriendlyName} {favorite.Latitude} {favorite.Longitude} {favorite.LocationEnabled} sel {favorite.IsSelected}");
            _output.WriteLine("regions " + string.Join(",", Plugin.Geofence.CrossGeofence.Current.Regions.Keys));
        }

        private static void AndroidHostLocation(double latitude, double longitude)
        {
            Xamarin.Essentials.Geolocation.SetFix(new Xamarin.Essentials.Location { Latitude = latitude, Longitude = longitude, Timestamp = System.DateTimeOffset.Now });
            (Plugin.Geolocator.CrossGeolocator.Current as Plugin.Geolocator.GeolocatorImplementation)?.SetPosition(
                new Plugin.Geolocator.Abstractions.Position { Latitude = latitude, Longitude = longitude, Timestamp = System.DateTimeOffset.Now });
            if (Plugin.Geofence.CrossGeofence.IsInitialized)
            {
                ((Plugin.Geofence.GeofenceImplementation)Plugin.Geofence.CrossGeofence.Current).SetLocation(new Plugin.Geofence.Abstractions.GeofenceLocation { Latitude = latitude, Longitude = longitude });
            }
        }
    }
}
