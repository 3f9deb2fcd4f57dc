/*
 * Each test starts from PairedPhone.AtMainScreen and dismisses the tour offer with "No, thanks".
 * It then either reads a stored setting or changes the simulated pair's receiver, charger or
 * program through the Pair handle. In the second case it waits for the matching text to appear,
 * reverts the change, and waits for that view to detach from the window.
 */
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Droid;
using Gandalf.Droid.Shared.ViewControls.Connectivity;
using Gandalf.Tests.App;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The app's checks of the instruments, each from a first start through the entry flow: the
    /// bond alert, the receiver in the ear, the focus program's notice.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class InstrumentChecksTests
    {
        [Fact]
        public async Task TheStatusTabRaisesNoBondAlertForThePairedInstruments()
        {
            using var paired = await PairedPhone.AtMainScreen();
            await paired.Phone.Tap("No, thanks");
            await paired.View<GNCharging>(Resource.Id.right_battery_rechargeable);

            // After the status tab shows the right battery view, the bonded_dialogs setting must
            // still read -1, the value this test expects when no bond alert was raised.
            Assert.Equal(-1, Mvx.Resolve<global::Persistence.IPersistenceManager>().GetUserSettingAsInt("bonded_dialogs"));
        }

        [Fact]
        public async Task AnotherReceiverThanTheFittedOneShowsTheReceiverDialogUntilItIsBack()
        {
            using var paired = await PairedPhone.AtMainScreen();
            await paired.Phone.Tap("No, thanks");

            // Receiver 3 stands for one other than the fitted one; setting receiver 1 back must
            // make the dialog leave the window.
            paired.Pair.Left.SetReceiver(3);
            var dialog = await paired.Phone.Shown(new StringsIds("RieNotificationBodyCriticalErrorLeft").Text);

            paired.Pair.Left.SetReceiver(1);
            await PairedPhone.Until(() => !dialog.IsAttachedToWindow);
        }

        [Fact]
        public async Task TheFocusProgramWithOneInstrumentInItsChargerShowsTheOneHearingAidNoticeUntilItIsLeft()
        {
            using var paired = await PairedPhone.AtMainScreen();
            await paired.Phone.Tap("No, thanks");
            paired.Pair.Right.SetInCharger(true);

            // The right instrument is in its charger, so selecting program 2 raises the
            // one-hearing-aid notice. Going back to program 1 must detach it.
            paired.Pair.Left.SelectProgram(2);

            var notice = await paired.Phone.Shown(new StringsIds("BeastOneHearingAidNotificationBody").Text);

            paired.Pair.Left.SelectProgram(1);
            await PairedPhone.Until(() => !notice.IsAttachedToWindow);
        }
    }
}
