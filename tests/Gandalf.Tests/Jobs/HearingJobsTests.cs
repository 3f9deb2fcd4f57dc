/*
 * Drives the app's main screen against a test pair of instruments, with each test starting from
 * its own PairedPhone that has gone through the entry flow to the main screen and is disposed at
 * the end. What the user does on sliders, buttons and the program carousel goes out to the pair
 * and is checked by polling the instruments' fields with PairedPhone.Until. Changes made on the
 * instruments, such as program, battery, charger and range, are checked by polling the screen's
 * views and view models. Views come from an awaited paired.View lookup, and sliders are touched
 * only once they are enabled and have a width.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Home;
using Gandalf.Droid.Areas.Home.Cards;
using Gandalf.Droid.Shared.HorizontalSlider;
using Gandalf.Droid.Shared.ViewControls.Connectivity;
using Gandalf.Droid.Shared.ViewControls.GraphicsControl;
using Gandalf.Tests.App;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The main screen's jobs on a pair of instruments, each from a first start through the
    /// entry flow: what the user does on the screen reaches the instruments, and what the
    /// wearer does on them shows on the screen.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class HearingJobsTests
    {
        [Fact]
        public async Task TheVolumeSliderAndMuteButtonReachBothInstruments()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var slider = await paired.View<HorizontalAnimSlider>(Resource.Id.VolumeBottom);
            // Waiting for a width above zero keeps the touch off a slider that is not laid out
            // yet.
            await PairedPhone.Until(() => slider.IsEnabled && slider.Width > 0);

            // A touch at 0.8 of the slider is expected to set both sides' microphone attenuation
            // to 226, and the mute button after it to set both to 0.
            paired.Touch(slider, 0.8f);
            await PairedPhone.Until(() => paired.Pair.Left.MicrophoneAttenuation == 226 && paired.Pair.Right.MicrophoneAttenuation == 226);

            var mute = await paired.View<ImageView>(Resource.Id.MutedButton_Bottom);
            paired.Phone.Host.RunOnMainSync(() => mute.PerformClick());
            await PairedPhone.Until(() => paired.Pair.Left.MicrophoneAttenuation == 0 && paired.Pair.Right.MicrophoneAttenuation == 0);
        }

        [Fact]
        public async Task SplitTheUpperSliderSetsTheRightSideAndTheLowerTheLeftAndBothStay()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var top = await paired.View<HorizontalAnimSlider>(Resource.Id.VolumeTop);
            var bottom = await paired.View<HorizontalAnimSlider>(Resource.Id.VolumeBottom);
            await PairedPhone.Until(() => bottom.IsEnabled && bottom.Width > 0);

            // After the split, the upper slider drives only the right side. Its touch at 0.8 sets
            // the right to 226 while the left keeps the 170 it had, and the lower slider at 0.2
            // then sets the left to 29.
            paired.Phone.Click(await paired.View<ImageView>(Resource.Id.splitButton));
            await PairedPhone.Until(() => top.IsEnabled);
            paired.Touch(top, 0.8f);
            await PairedPhone.Until(() => paired.Pair.Right.MicrophoneAttenuation == 226);
            Assert.Equal(170, paired.Pair.Left.MicrophoneAttenuation);
            paired.Touch(bottom, 0.2f);
            await PairedPhone.Until(() => paired.Pair.Left.MicrophoneAttenuation == 29);

            // The split is kept: neither side takes the other's volume later.
            await Task.Delay(2000);
            Assert.Equal((29, 226), (paired.Pair.Left.MicrophoneAttenuation, paired.Pair.Right.MicrophoneAttenuation));
        }

        [Fact]
        public async Task TheStreamerSliderSetsTheTelecoilProgramsVolume()
        {
            using var paired = await PairedPhone.AtMainScreen();
            // Program 4 is the telecoil program, the fourth name in the carousel. Its streamer
            // slider changes stream attenuation only, so microphone attenuation stays at 170.
            paired.Pair.Left.SelectProgram(4);
            var slider = await paired.View<HorizontalAnimSlider>(Resource.Id.StreamerBottom);
            await PairedPhone.Until(() => slider.IsEnabled && slider.Width > 0);

            paired.Touch(slider, 0.3f);

            await PairedPhone.Until(() => paired.Pair.Left.StreamAttenuation == 62 && paired.Pair.Right.StreamAttenuation == 62);
            Assert.Equal(170, paired.Pair.Left.MicrophoneAttenuation);
        }

        [Fact]
        public async Task AProgramChosenInTheAppOrOnAnInstrumentShowsOnBoth()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var carousel = await paired.View<Android.Views.View>(Resource.Id.HomeTopCarouselLayout);
            var restaurant = Droid.Phone.Views(carousel).OfType<TextView>().First(t => t.Text == "Restaurant");

            paired.Phone.Click(restaurant);
            await PairedPhone.Until(() => paired.Pair.Left.Program == 2 && paired.Pair.Right.Program == 2);

            // Instrument programs count from 1 and the card pager from 0. Program 3 on the left
            // instrument shows as card 2, just as tapping Restaurant, the second name, set program
            // 2.
            paired.Pair.Left.SelectProgram(3);
            var cards = Droid.Phone.Views(paired.Main.Window.DecorView).OfType<CardsViewPager>().Single();
            await PairedPhone.Until(() => cards.CurrentItem == 2);
        }

        [Fact]
        public async Task ABatteryRunningDownShowsOnTheStatusTab()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var gauge = await paired.View<GNCharging>(Resource.Id.left_battery_rechargeable);
            var dots = Droid.Phone.Views(gauge).OfType<MultiCircleView>().Single();
            // The left gauge starts with four filled dots, and a battery level of 2 is expected to
            // leave one.
            Assert.Equal(4, dots.FilledCount);

            paired.Pair.Left.SetBatteryLevel(2);

            await PairedPhone.Until(() => dots.FilledCount == 1);
        }

        [Fact]
        public async Task BothInstrumentsInTheirChargerDisableTheHomeScreenUntilTheyLeaveIt()
        {
            using var paired = await PairedPhone.AtMainScreen();

            paired.Pair.Left.SetInCharger(true);
            paired.Pair.Right.SetInCharger(true);

            await paired.Phone.Shown(new Gandalf.Classes.StringsIds("HomeBatteryChargeText").Text);
            // While both instruments charge, the main screen is expected on tab index 1, the
            // status tab.
            Assert.Equal(1, paired.Main.ViewModel.SelectedIndex);

            // Out of the charger they start up again, and the app meets them as started.
            paired.Pair.Left.SetInCharger(false);
            paired.Pair.Right.SetInCharger(false);
            var home = MvvmCross.Platform.Mvx.GetSingleton<Gandalf.ViewModels.HomeViewModel>().DisableStateModel;
            var system = MvvmCross.Platform.Mvx.Resolve<global::Model.IHearingModel>().CurrentHearingSystem;
            // Recovery needs both the home disable state back at Enabled and both instruments
            // connected again.
            await PairedPhone.Until(() => home.HomeDisableState == Gandalf.ViewModels.HomeDisableStateEnum.Enabled && system.GetConnectedHearingInstruments().Count == 2);
        }

        [Fact]
        public async Task TheReconnectOfAnInstrumentBackInRangeEndsOnlyOnceItIsConnected()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var connection = MvvmCross.Platform.Mvx.Resolve<global::Model.IConnectionManager>();
            var system = MvvmCross.Platform.Mvx.Resolve<global::Model.IHearingModel>().CurrentHearingSystem;
            var endedWhileConnecting = false;
            // The handler ORs into the flag, so a single finish while discovery is still running
            // and the system is not fully connected fails the test, whatever later finishes
            // report.
            paired.Main.ViewModel.ReconnectModel.LeftModel.ReconnectHasFinished += (s, e) =>
                endedWhileConnecting |= connection.DiscoverState != global::Model.ConnectionManagerDiscoverState.Idle && !system.HearingSystemFullyConnected();

            paired.Pair.Left.InRange = false;
            // Only the left instrument leaves range. Waiting for the loss first makes sure a
            // reconnect is under way before the instrument comes back.
            await PairedPhone.Until(() => !system.HearingSystemFullyConnected());
            paired.Pair.Left.InRange = true;
            await PairedPhone.Until(() => system.HearingSystemFullyConnected());

            Assert.False(endedWhileConnecting);
        }
    }
}
