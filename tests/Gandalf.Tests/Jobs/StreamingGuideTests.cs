using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Personal.Learning;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.MenuList.Views;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The streaming guide under My hearing, for instruments that stream over Android's hearing
    /// aid profile (ASHA) and are not yet paired in it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StreamingGuideTests
    {
        [Fact]
        public async Task TheStreamingGuideTellsHowToPairTheInstrumentsForStreamingAndItsNoticeGoesOnceSeen()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var phone = paired.Phone;
            await phone.Tap(Resources.Strings.ConsentPopupButtonNoThanks);
            await phone.Tap("My hearing");
            var main = (MainActivity)phone.Host.TopActivity;
            // The item's "!" (the menu is made anew when a badge changes).
            GNBadge Badge(ViewStates shows) => Droid.Phone.Views(main.Window.DecorView).OfType<MenuSimpleItemView>()
                .Where(i => Droid.Phone.Views(i).OfType<TextView>().Any(t => t.Text == Resources.Strings.MyCyvezoLearningMenuTitleDirectStreaming))
                .SelectMany(Droid.Phone.Views).OfType<GNBadge>().FirstOrDefault(b => b.Visibility == shows);
            await phone.WaitFor(() => Badge(ViewStates.Visible));
            await phone.Tap(Resources.Strings.MyCyvezoLearningMenuTitleDirectStreaming);

            var guide = await phone.WaitFor(() => main.SupportFragmentManager.Fragments.OfType<AshaGuideFailureCaseFragment>().FirstOrDefault()?.View);
            phone.Host.RunOnMainSync(() => Assert.All(new[] { Resource.Id.paragraph, Resource.Id.failurePoint_detail, Resource.Id.failurePoint2_detail },
                id => Assert.False(string.IsNullOrEmpty(guide.FindViewById<TextView>(id).Text))));

            // Seen, the guide's "!" leaves its menu item.
            await phone.WaitFor(() => Badge(ViewStates.Gone));
        }
    }
}
