/*
 * Drives the app through My hearing's tips archive and the tips intro, checking what is shown by
 * waiting for texts and for open dialogs to close. Two tests open the archive from a demo main
 * screen; one of them checks, through a weak reference and repeated collections, that the
 * archive's view model is freed after being left twice. The intro tests share FirstTip, which
 * starts a paired phone, turns on accelerated mode from the test pages and walks the intro to the
 * first tip. FirstTip disposes the phone if a step throws; otherwise the caller owns it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Droid.Areas.Personal.Nudging;
using Gandalf.Tests.App;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// Tips (nudging): the archive under My hearing, a tip opened from it, and the tips the intro's
    /// choice brings one after another.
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
            // WaitFor polls until its lambda gives a non-null value, so the ternary waits until
            // the confirm button has closed every dialog.
            await phone.Tap(Resources.Strings.NudgingTipConfirmButton);
            await phone.WaitFor(() => phone.Host.Dialogs.Count == 0 ? phone : null);
        }

        [Fact]
        public async Task AnArchiveLeftAndOpenedAgainIsLetGo()
        {
            using var phone = await MainScreenTests.DemoMainScreen();
            await phone.Tap("My hearing");
            // Only the first visit's view model is tracked; a second visit is what should let it
            // go.
            var archive = await OpenAndLeaveArchive(phone);
            // The activity keeps the fragment it showed last until it shows that one again.
            await OpenAndLeaveArchive(phone);
            // Several rounds of collection and finalizers, since one pass can leave objects that
            // are reachable only from pending finalizers.
            for (var i = 0; i < 5; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            Assert.False(archive.IsAlive);
        }

        private static async Task<WeakReference> OpenAndLeaveArchive(Droid.Phone phone)
        {
            await phone.Tap(Resources.Strings.MyMenuNudgingTipsText);
            var main = (Gandalf.Droid.MainActivity)phone.Host.TopActivity;
            // A WeakReference comes back once the fragment exists and has its view model; being
            // weak, it does not itself keep the view model alive.
            var archive = await phone.WaitFor(() => main.SupportFragmentManager.Fragments.OfType<NudgeItemsFragment>().FirstOrDefault()?.ViewModel is { } vm ? new WeakReference(vm) : null);
            phone.Host.SendKeyDownUpSync(Android.Views.Keycode.Back);
            // Waits until Back has removed every archive fragment; phone is only a non-null
            // signal.
            await phone.WaitFor(() => main.SupportFragmentManager.Fragments.OfType<NudgeItemsFragment>().Any() ? null : phone);
            return archive;
        }

        [Fact]
        public async Task ChoosingHowOftenInTheIntroShowsTheFirstTipAtItsProgram()
        {
            // Every check lies in FirstTip, which fails unless the first tip's text is shown.
            using var paired = await FirstTip();
        }

        [Fact]
        public async Task AfterTheFirstTipTheNextOneShowsAtItsItem()
        {
            using var paired = await FirstTip();
            var phone = paired.Phone;
            // Confirming closes the first tip's dialog before the next tip can come.
            await phone.Tap(Resources.Strings.NudgingTipConfirmButton);
            await phone.WaitFor(() => phone.Host.Dialogs.Count == 0 ? phone : null);

            // Going to My hearing and back to Home shows the home screen again, where the next tip
            // is due.
            await phone.Tap("My hearing");
            await phone.Tap("Home");
            await phone.Shown(Resources.Strings.NudgingFunctionalTip1Week1);
        }

        /// <summary>
        /// The test pages' accelerated mode makes tips due at once; the intro, with a choice of how
        /// often, then shows the first tip at the everyday program.
        /// </summary>
        private static async Task<PairedPhone> FirstTip()
        {
            var paired = await PairedPhone.AtMainScreen();
            try
            {
                // On success the caller's using disposes the phone; on failure the catch below
                // does, since no caller holds it yet.
                await ToFirstTip(paired.Phone, paired.Main);
                return paired;
            }
            catch
            {
                paired.Dispose();
                throw;
            }
        }

        private static async Task ToFirstTip(Droid.Phone phone, Gandalf.Droid.MainActivity main)
        {
            await phone.Tap(Resources.Strings.ConsentPopupButtonNoThanks);

            // The test pages' accelerated mode: tips are due at once.
            phone.Host.RunOnMainSync(() => main.FindViewById(Gandalf.Droid.Resource.Id.connectivityTab).PerformLongClick());
            // Turns on the mode from the test pages; Back then leaves them.
            await phone.Tap("Nudging accelerated mode");
            phone.Host.SendKeyDownUpSync(Android.Views.Keycode.Back);
            // Returning to Home brings up the intro with tips already due.
            await phone.Tap("My hearing");
            await phone.Tap("Home");

            // Next, then the intro's second option for how often, then Go; the week-0 functional
            // tip is expected first.
            await phone.Tap(Resources.Strings.EntryflowButtonNext);
            await phone.Tap(Resources.Strings.NudgingIntro2Option2);
            await phone.Tap(Resources.Strings.NudgingIntroGoButton);
            await phone.Shown(Resources.Strings.NudgingFunctionalTip1Week0);
        }
    }
}
