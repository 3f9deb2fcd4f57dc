using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using Common;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Home;
using Gandalf.Droid.Areas.Home.Cards;
using Gandalf.Droid.Areas.EntryFlow;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using HearingInstruments;
using Model;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The entry flow (pairing) of a first start, with a pair of instruments paired in the
    /// phone's settings, through the app's own screens; a second start with that pair skips it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class EntryFlowTests
    {
        [Fact]
        public async Task AllowingLocationConnectsThePairAndOpensTheMainScreen()
        {
            var pair = InstrumentPair.Attach();
            using var phone = new Phone();
            try
            {
                var main = await phone.ToMainScreen();

                Assert.True((await Singleton.Get<global::Persistence.IPersistenceManager>()).EntryFlowCompleted());
                await phone.WaitFor(() => Phone.Views(main.Window.DecorView).OfType<HomeDisableStateView>().SingleOrDefault(v => v.Visibility == Android.Views.ViewStates.Gone));
                Assert.DoesNotContain(phone.Host.Activities, a => a is EntryFlowFragmentActivity);
            }
            finally
            {
                await (await Singleton.Get<IConnectionManager>()).DisconnectAsync();
                pair.Detach();
            }
        }

        [Fact]
        public async Task ThePermissionPageShowsWhyTheAppAsksForLocation()
        {
            using var phone = new Phone();
            await phone.Tap(new Gandalf.Classes.StringsIds("ConsentPopupToolbarItemAgree").Text);

            await phone.Shown(Resources.Strings.GCLocationPermissionBody);
            Assert.IsType<EntryFlowFragmentActivity>(phone.Host.TopActivity);
        }

        [Fact]
        public async Task OpenSettingsOnThePermissionPageShowsTheRebootVideosUntilClosed()
        {
            using var phone = new Phone();
            await phone.Tap(new Gandalf.Classes.StringsIds("ConsentPopupToolbarItemAgree").Text);
            await phone.Shown(Resources.Strings.GCLocationPermissionBody);

            phone.Click(phone.Host.TopActivity.FindViewById(Resource.Id.show_hi_reboot_link));
            // The dialog opens its two videos, packed with the app, and its close leaves them.
            phone.Click(await phone.WaitFor(() => phone.Host.Dialogs.LastOrDefault()?.FindViewById(Resource.Id.reboot_close_button)));

            await phone.WaitFor(() => phone.Host.Dialogs.Count == 0 ? phone.Host.TopActivity as EntryFlowFragmentActivity : null);
            await phone.Shown(Resources.Strings.GCLocationPermissionBody);
        }

        [Fact]
        public async Task ASecondStartWithThePairAsItWasLeftGoesToTheMainScreen()
        {
            var data = System.IO.Directory.CreateTempSubdirectory().FullName;
            var file = System.IO.Path.Combine(data, "instruments.json");
            var pair = InstrumentPair.Attach(file);
            try
            {
                using (var first = new Phone(data: data))
                {
                    var main = await first.ToMainScreen();
                    var carousel = main.FindViewById(Resource.Id.HomeTopCarouselLayout);
                    first.Click(await first.WaitFor(() => Phone.Views(carousel).OfType<TextView>().FirstOrDefault(t => t.Text == "Restaurant")));
                    await PairedPhone.Until(() => pair.Left.Program == 2 && pair.Right.Program == 2);
                }

                // The instruments restart too: what they hold comes back from their file.
                pair.Detach();
                pair = InstrumentPair.Attach(file);
                // Switched off at the start, the known pair is still the phone's hearing system
                // once the app tries to connect it, so a later pass of the startup rules keeps it.
                pair.Left.InRange = pair.Right.InRange = false;
                using var second = new Phone(data: data);
                var system = MvvmCross.Platform.Mvx.Resolve<IHearingModel>().CurrentHearingSystem;
                var home = await second.WaitFor(() => second.Host.TopActivity as MainActivity);
                var ble = await Singleton.Get<global::BLE.IBLEManager>();
                await PairedPhone.Until(() => new[] { system.HILeft, system.HIRight }.All(hi => ble.CreateDevice(System.Guid.Parse(hi.UUID)).State == global::BLE.BLEDeviceState.Connecting));
                Assert.False(MvvmCross.Platform.Mvx.Resolve<Gandalf.Classes.IEntryFlowManager>().ShouldStartEntryFlow(null));
                pair.Left.InRange = pair.Right.InRange = true;
                await PairedPhone.Until(() => system.HILeft.State == HearingInstrumentState.Connected && system.HIRight.State == HearingInstrumentState.Connected);
                Assert.DoesNotContain(second.Host.Activities, a => a is EntryFlowFragmentActivity);

                // Every program by its own name, the one chosen before the phone ended selected.
                await PairedPhone.Until(() => Phone.Views(home.Window.DecorView).OfType<CardsViewPager>().Single().CurrentItem == 1);
                var names = Phone.Views(home.FindViewById(Resource.Id.HomeTopCarouselLayout)).Where(v => v.Id == Resource.Id.preset_item_control_text);
                Assert.Equal(new[] { "Everyday", "Restaurant", "Tinnitus", "Telecoil" }, names.Cast<TextView>().Select(t => t.Text));

                // The start goes on to the main screen's offers (the tour), where it waits.
                await second.Shown("No, thanks");
            }
            finally
            {
                pair.Detach();
                System.IO.Directory.Delete(data, true);
            }
        }

        [Fact]
        public async Task DenyingLocationKeepsTheFlowOnThePermissionPage()
        {
            using var phone = new Phone();
            var allow = new Gandalf.Classes.StringsIds("GCLocationPermissionAllowButtonLabel").Text;
            await phone.Tap(new Gandalf.Classes.StringsIds("ConsentPopupToolbarItemAgree").Text);
            await phone.Tap(allow);
            await phone.AnswerPermission(false);

            // Asked again once refused, the system prompt shows no more after a second refusal:
            // the page sends the user to the app's settings instead.
            await phone.Tap(allow);
            await phone.AnswerPermission(false);
            await phone.Shown(new Gandalf.Classes.StringsIds("EntryFlowPairingPrepareBody2Step3IOS").Text);
            Assert.IsType<EntryFlowFragmentActivity>(phone.Host.TopActivity);
            Assert.Null(phone.Host.PermissionRequest);
        }

        [Fact]
        public async Task APageOpenedOutsideARunningFlowTakesItsButtonWithoutFailing()
        {
            new AppRig(onDevice: false);
            var page = new Gandalf.ViewModels.EntryFlow.EntryFlowDoneViewModel();
            page.Init(null);
            await PairedPhone.Until(() => page.Buttons.Count > 0);

            page.Buttons.Last().Click.Execute(null);

            Assert.Null(page.StateMachine);
        }
    }
}
