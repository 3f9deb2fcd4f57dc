using System.Threading.Tasks;
using Gandalf.Tests.App;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// Tips (nudging): the archive under My hearing, and a tip opened from it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class NudgingTests
    {
        [Fact]
        public async Task ATipOpenedFromTheArchiveIsShownOnTheHomeScreen()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            await phone.Tap("My hearing");
            await phone.Tap(Resources.Strings.MyMenuNudgingTipsText);
            await phone.Tap(Resources.Strings.NudgingMotivationalTipHeader1Week3);

            await phone.Shown(Resources.Strings.NudgingMotivationalTip1Week3);
            await phone.Tap(Resources.Strings.NudgingTipConfirmButton);
            await phone.WaitFor(() => phone.Host.Dialogs.Count == 0 ? phone : null);
        }
    }
}
