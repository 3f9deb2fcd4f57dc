using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using Gandalf.Droid.Areas.Home.Favorite;
using Gandalf.Droid.Areas.Home.ProgramOverview;
using Gandalf.Favorites;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// Favorites and their location: a favorite added from the program overview with the phone's
    /// location, the program it keeps selected again when the wearer comes back there, and the
    /// place it keeps when renamed elsewhere.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class FavoritesTests
    {
        [Fact]
        public async Task AFavoriteSavedWithItsLocationIsSelectedAgainOnComingBackThere()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var (phone, pair) = (paired.Phone, paired.Pair);
            await phone.Tap("No, thanks");
            Location(55.6761, 12.5683);
            phone.Touch(paired.Main.FindViewById(Gandalf.Droid.Resource.Id.HomeDragButton));
            await phone.Tap("Add");
            await phone.Shown("Add location");
            phone.Touch(phone.Host.TopActivity.FindViewById(Gandalf.Droid.Resource.Id.locationSwitch));
            await phone.Tap("OK");
            await phone.Tap("Save");

            var favorites = Mvx.GetSingleton<FavoriteManager>();
            var favorite = await phone.WaitFor(() => favorites.Favorites.SingleOrDefault());
            Assert.Equal((55.6761, 12.5683), (favorite.Latitude, favorite.Longitude));
            Assert.True(Plugin.Geofence.CrossGeofence.Current.Regions.ContainsKey(favorite.Id.ToString()));

            // The wearer steps to the second program on the instrument, walks away and back.
            pair.Left.SelectProgram(2);
            await phone.WaitFor(() => favorites.Favorites.Single().IsSelected ? null : favorites);
            Location(55.70, 12.60);
            Location(55.6761, 12.5683);

            await phone.WaitFor(() => favorites.Favorites.Single().IsSelected ? favorites : null);
            await phone.WaitFor(() => pair.Left.Program == favorite.ProgramIndex + 1 ? pair : null);

            // Away from that place, the wearer opens the favorite from the program overview,
            // waits for the phone's own position on its map and renames it.
            await phone.WaitFor(() => phone.Host.TopActivity as Gandalf.Droid.MainActivity);
            Location(55.70, 12.60);
            phone.Touch(paired.Main.FindViewById(Gandalf.Droid.Resource.Id.HomeDragButton));
            await phone.Tap("Edit");
            var overview = Phone.Views(paired.Main.Window.DecorView).OfType<ProgramOverviewSectionsList>().Single();
            phone.Click(await phone.WaitFor(() => Phone.Views(overview).OfType<TextView>().LastOrDefault(t => t.Text == "Favorite 1")));
            var details = await phone.WaitFor(() => phone.Host.TopActivity as FavoriteDetailsActivity);
            var map = details.ViewModel.Sections.Select(s => s.SectionContentViewModel).OfType<SectionLocationViewModel>().Single().FavoriteMapLocationViewModel;
            await phone.WaitFor(() => map.CurrentPosition);
            phone.Host.RunOnMainSync(() => details.FindViewById<EditText>(Gandalf.Droid.Resource.Id.rename_edit_txt).Text = "Work");
            await phone.Tap("Save");

            var renamed = await phone.WaitFor(() => favorites.Favorites.SingleOrDefault(f => f.FriendlyName == "Work"));
            Assert.Equal((55.6761, 12.5683), (renamed.Latitude, renamed.Longitude));
        }

        [Fact]
        public async Task AFavoriteWhoseProgramMovedIsCheckedAgainstTheProgramItMovedTo()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var (phone, pair) = (paired.Phone, paired.Pair);
            var favorites = Mvx.GetSingleton<FavoriteManager>();
            pair.Left.SelectProgram(2);
            var favorite = await phone.WaitFor(() =>
                favorites.CanAddFavorite() == AddFavoriteEnumStatus.IsPossible && favorites.CreateFavoriteSnapShotFromHI() is { ProgramIndex: 1 } snapshot ? snapshot : null);
            favorite.FriendlyName = "Restaurant";

            // Saved when the second program stood in the third slot, where the tinnitus program
            // is now.
            favorite.ProgramIndex = 2;
            phone.Host.RunOnMainSync(() =>
            {
                favorites.AddUnmodifiedFavorite(favorite);
                favorites.DeleteInconsistentFavorites();
            });

            Assert.Equal(1U, Assert.Single(favorites.Favorites).ProgramIndex);
        }

        /// <summary>
        /// A position fix, as the example host reports it to each location stand-in the app
        /// listens to.
        /// </summary>
        internal static void Location(double latitude, double longitude)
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
