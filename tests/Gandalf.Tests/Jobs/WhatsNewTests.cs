using System.Threading.Tasks;
using Gandalf.Droid.Areas.WhatsNew;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// What's new: asked for once after an update, and its pages.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class WhatsNewTests
    {
        [Fact]
        public async Task AfterAnUpdateTheAppOffersWhatIsNewOnceAndShowsItsPages()
        {
            // The phone's settings as an earlier version of the app left them: its what's-new seen.
            using var phone = new Phone(app => new global::Persistence.Droid.PersistenceManager(app)
                .SetUserSetting(BaseWhatsNewRepository.WhatsNewAlertHasBeenShownForVersionRow + ".0.9.0", true));
            await phone.Tap("Decline");
            await phone.Shown(Resources.Strings.WhatsNewDialogBody);
            await phone.Tap(Resources.Strings.NudgingIntro1YesButton);

            await phone.WaitFor(() => phone.Host.TopActivity as WhatsNewActivity);
            await phone.Shown(Resources.Strings.HelpFavoritesLocationText);

            // Shown for this version, it is not offered again.
            var settings = new global::Persistence.Droid.PersistenceManager(phone.Application);
            Assert.Contains(settings.GetUserSettingsForStringWildCard(BaseWhatsNewRepository.WhatsNewAlertHasBeenShownForVersionRow),
                s => s.Key.EndsWith(MvvmCross.Platform.Mvx.Resolve<Classes.IAppInfo>().AppVersion));
        }
    }
}
