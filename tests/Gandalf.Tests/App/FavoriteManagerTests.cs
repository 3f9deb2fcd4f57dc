/*
 * Tests the favorite manager of an app started in demo mode: the limits AddFavorite enforces, that
 * AddUnmodifiedFavorite lists a favorite once, and that DeleteInconsistentFavorites moves a
 * favorite to the slot its program now has. It also checks how the tinnitus details view model
 * labels a nature sound, with the hearing model replaced by a chain of fakes.
 */
using System;
using Gandalf.Favorites;
using Gandalf.Tests.Model;
using Gandalf.ViewModels.Favorites;
using Model;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.App
{
    [Collection(AppCollection.Name)]
    public class FavoriteManagerTests
    {
        [Fact]
        public void AddFavoriteRefusesOnePastTheMaximumOrWithATooShortName()
        {
            new AppRig(onDevice: false);
            var favorites = Mvx.Resolve<IFavoriteManager>();
            // Each snapshot starts from CreateFavoriteSnapShotFromHI and differs only in its
            // friendly name.
            Favorite Snapshot(string name)
            {
                var favorite = favorites.CreateFavoriteSnapShotFromHI();
                favorite.FriendlyName = name;
                return favorite;
            }

            // The empty name is refused before any favorite exists, so the ten below all fit.
            Assert.Throws<ArgumentException>(() => favorites.AddFavorite(Snapshot("")));
            for (var i = 1; i <= 10; i++)
            {
                favorites.AddFavorite(Snapshot("Place " + i));
            }

            // The eleventh is refused and, as the count shows, not kept.
            Assert.Throws<global::Persistence.MaxNumberOfFavoritesException>(() => favorites.AddFavorite(Snapshot("Place 11")));
            Assert.Equal(10, favorites.Favorites.Count);
        }

        [Fact]
        public void AddUnmodifiedFavoriteListsTheFavoriteOnce()
        {
            new AppRig(onDevice: false);
            var favorites = Mvx.GetSingleton<FavoriteManager>();
            var favorite = favorites.CreateFavoriteSnapShotFromHI();
            favorite.FriendlyName = "Place 1";

            favorites.AddUnmodifiedFavorite(favorite);

            Assert.Single(favorites.Favorites);
        }

        [Fact]
        public void AFavoriteWhoseProgramMovedToAHigherSlotFollowsIt()
        {
            new AppRig(onDevice: false);
            var favorites = Mvx.GetSingleton<FavoriteManager>();
            var favorite = favorites.CreateFavoriteSnapShotFromHI();
            favorite.FriendlyName = "Place 1";
            // Saved on the first slot, whose program (environment 3) now stands in the third.
            favorite.ProgramIndex = 0;
            favorite.ProgramEnvironmentId = 3;
            favorites.AddUnmodifiedFavorite(favorite);

            favorites.DeleteInconsistentFavorites();

            // 2 is the zero-based third slot; the favorite is kept and moved, not deleted.
            Assert.Equal(2U, Assert.Single(favorites.Favorites).ProgramIndex);
        }

        [Fact]
        public void TheTinnitusDetailsOfAFavoriteWithANatureSoundNameTheSound()
        {
            new AppRig(onDevice: false);
            // Each Fake.Create gives the proxy and its fake, whose Returns are keyed by member
            // name. The chain of model, system, instrument and program answers what the view model
            // asks for.
            var (program, programFake) = Fake<IProgram>.Create();
            programFake.Returns["AnyEnabledHighLevelTinnitusManagerFeatures"] = true;
            programFake.Returns["GetDefaultFeatureValueNameForFeatureWithName"] = "Off";
            var (instrument, instrumentFake) = Fake<IHearingInstrument>.Create();
            instrumentFake.Returns["GetProgramForIndex"] = program;
            var (system, systemFake) = Fake<IHearingSystem>.Create();
            systemFake.Returns["GetHearingInstrumentWithBestAvailableState"] = instrument;
            var (model, modelFake) = Fake<IHearingModel>.Create();
            modelFake.Returns["CurrentHearingSystem"] = system;
            // This is registered after AppRig, so the view model resolves this fake in place of
            // the app's hearing model.
            Mvx.RegisterSingleton(model);
            var details = new TSGFavoriteDetailsViewModel(null);

            details.ReflectFromFavorite(new Favorite { NatucyveZosUnified = "Brook" });

            Assert.Equal("Water creek", details.NatucyveZoValueLabel.Text.Text);
        }
    }
}
