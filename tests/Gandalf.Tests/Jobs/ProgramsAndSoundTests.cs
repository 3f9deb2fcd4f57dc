using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using BLE.HI.BaseTypes;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Home.Cards;
using Gandalf.Droid.Shared.ViewControls.GainControl;
using Gandalf.Droid.Shared.ViewControls.SliderControl;
using Gandalf.Droid.Shared.ViewControls.TSG;
using Gandalf.Tests.App;
using Model;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// The programs' overview and editor, and the fine tuning screen (sound enhancer, bass,
    /// middle and treble, tinnitus sound generator) on a pair of instruments: what is changed
    /// there is kept by both instruments.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ProgramsAndSoundTests
    {
        [Fact]
        public async Task AProgramRenamedInTheOverviewIsKeptByTheInstrumentsAndShownInTheCarousel()
        {
            using var paired = await PairedPhone.AtMainScreen();
            paired.Phone.Touch(paired.Main.FindViewById(Resource.Id.HomeDragButton));
            await paired.Phone.Tap("Edit");
            var grid = await paired.View<View>(Resource.Id.programOverview_section_grid);
            paired.Phone.Click(Droid.Phone.Views(grid).OfType<TextView>().First(t => t.Text == "Restaurant"));

            var name = await paired.Phone.WaitFor(() => paired.Phone.Host.TopActivity.FindViewById<EditText>(Resource.Id.nameEditText));
            paired.Phone.Host.RunOnMainSync(() => name.Text = "Jazz club");
            await paired.Phone.Tap("Save");

            await PairedPhone.Until(() => paired.Pair.Left.ProgramName(2) == "Jazz club" && paired.Pair.Right.ProgramName(2) == "Jazz club");
            var carousel = await paired.View<View>(Resource.Id.HomeTopCarouselLayout);
            await paired.Phone.WaitFor(() => Droid.Phone.Views(carousel).OfType<TextView>().FirstOrDefault(t => t.Text == "Jazz club"));
        }

        [Fact]
        public async Task TheNoiseReductionAndTheBassSetOnTheFineTuningScreenReachBothInstruments()
        {
            using var paired = await PairedPhone.AtMainScreen();
            await paired.Phone.Tap("Fine tune");
            var sliders = await paired.Phone.WaitFor(() => paired.Phone.Host.TopActivity.FindViewById(Resource.Id.ghc_sliderContainer));
            var noise = Droid.Phone.Views(sliders).OfType<SliderControl>().First();
            var bass = Droid.Phone.Views(paired.Phone.Host.TopActivity.Window.DecorView).OfType<GainSliderControl>().First();
            await PairedPhone.Until(() => noise.Enabled && noise.Width > 0);

            paired.Touch(noise, 1f);
            // The bass where it is touched: a third down its height raises it 3 dB, two thirds lowers it 3 dB.
            Touch(paired, bass, 0.3f);

            var strong = CommandId("Pnr.Mode", "Strong");
            await PairedPhone.Until(() => paired.Pair.Left.StandardFeatures(1).Contains(strong) && paired.Pair.Right.StandardFeatures(1).Contains(strong));
            await PairedPhone.Until(() => Bass(paired.Pair.Left) == 12 && Bass(paired.Pair.Right) == 12);
            Touch(paired, bass, 0.7f);
            await PairedPhone.Until(() => Bass(paired.Pair.Left) == -12 && Bass(paired.Pair.Right) == -12);
        }

        /// <summary>
        /// A finger down and up at that fraction of the upright slider's height.
        /// </summary>
        private static void Touch(PairedPhone paired, View slider, float down) => paired.Phone.Host.RunOnMainSync(() =>
        {
            slider.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, slider.Width / 2f, down * slider.Height, 0));
            slider.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, slider.Width / 2f, down * slider.Height, 0));
        });

        /// <summary>
        /// The first program's bass on the instrument, in quarter dB.
        /// </summary>
        private static int Bass(HearingInstruments.Instrument instrument) => GainDataUtility.CreateGainInfoFromGainDataP6(instrument.GainData(1)).ToModel().Bass;

        [Fact]
        public async Task ResetOnTheFineTuningScreenBringsTheNoiseReductionBackOnBothInstruments()
        {
            using var paired = await PairedPhone.AtMainScreen();
            var fitted = paired.Pair.Left.StandardFeatures(1);
            await paired.Phone.Tap("Fine tune");
            var sliders = await paired.Phone.WaitFor(() => paired.Phone.Host.TopActivity.FindViewById(Resource.Id.ghc_sliderContainer));
            var noise = Droid.Phone.Views(sliders).OfType<SliderControl>().First();
            await PairedPhone.Until(() => noise.Enabled && noise.Width > 0);
            paired.Touch(noise, 1f);
            var strong = CommandId("Pnr.Mode", "Strong");
            await PairedPhone.Until(() => paired.Pair.Left.StandardFeatures(1).Contains(strong) && paired.Pair.Right.StandardFeatures(1).Contains(strong));

            await paired.Phone.Tap("Reset");

            await PairedPhone.Until(() => paired.Pair.Left.StandardFeatures(1).SequenceEqual(fitted) && paired.Pair.Right.StandardFeatures(1).SequenceEqual(fitted));
        }

        [Fact]
        public async Task TheTinnitusProgramsWhiteNoiseModulationTurnedOffReachesBothInstruments()
        {
            using var paired = await PairedPhone.AtMainScreen();
            await OpenTheTinnitusManager(paired);
            var off = await paired.Phone.WaitFor(() => Droid.Phone.Views(paired.Phone.Host.TopActivity.Window.DecorView).OfType<TSGAmplitudeButton>().FirstOrDefault(b => b.Enabled));

            paired.Phone.Click(off);

            var modulationOff = CommandId("Tsg.AmplitudeModulationAttenuation", "Off");
            await PairedPhone.Until(() => paired.Pair.Left.StandardFeatures(3).Contains(modulationOff) && paired.Pair.Right.StandardFeatures(3).Contains(modulationOff));
        }

        [Fact]
        public async Task TheTinnitusNoiseHandlesDraggedSetTheNoiseBandOnBothInstruments()
        {
            using var paired = await PairedPhone.AtMainScreen();
            await OpenTheTinnitusManager(paired);
            var noise = await paired.Phone.WaitFor(() => Droid.Phone.Views(paired.Phone.Host.TopActivity.Window.DecorView).OfType<TSGNoise>().FirstOrDefault(n => n.Enabled && n.Width > 0));

            // Each handle sets its own end of the band where it is let go, one after the other.
            foreach (var (low, high) in new[] { ("1000Hz", "4000Hz"), ("1500Hz", "6000Hz") })
            {
                var band = new[] { CommandId("Tsg.HighpassCutoffFrequency", low), CommandId("Tsg.LowpassCutoffFrequency", high) };
                Drag(paired, noise, 0, low);
                await PairedPhone.Until(() => Holds(paired, band.Take(1)));
                Drag(paired, noise, 1, high);
                await PairedPhone.Until(() => Holds(paired, band));
            }
        }

        /// <summary>
        /// The wearer switches to the third program, "Tinnitus", and opens its tinnitus manager
        /// once the home screen shows its card (the carousel names every program all along).
        /// </summary>
        private static async Task OpenTheTinnitusManager(PairedPhone paired)
        {
            paired.Pair.Left.SelectProgram(3);
            var cards = Droid.Phone.Views(paired.Main.Window.DecorView).OfType<CardsViewPager>().Single();
            await PairedPhone.Until(() => cards.CurrentItem == 2);
            await paired.Phone.Tap("Fine tune");
            await paired.Phone.Tap("Tinnitus manager");
        }

        /// <summary>
        /// The noise view's handle (0 the band's low end, 1 its high end) taken at its centre and
        /// let go where the view shows that frequency.
        /// </summary>
        private static void Drag(PairedPhone paired, TSGNoise noise, int end, string frequency)
        {
            float from = 0, to = 0;
            paired.Phone.Host.RunOnMainSync(() =>
            {
                var handles = Droid.Phone.Views(noise).OfType<TSGNoiseSlider>().ToList();
                from = handles[end].Left + handles[end].TranslationX + handles[end].Width / 2f;
                to = noise.FrequencyValues.Single(v => v.Value == frequency).Position * (handles[1].Left - handles[0].Left) + handles[end].Width / 2f;
            });
            paired.Phone.Drag(noise, from, to);
        }

        /// <summary>
        /// Both instruments' third program holds these feature values.
        /// </summary>
        private static bool Holds(PairedPhone paired, IEnumerable<byte> values) =>
            values.All(v => paired.Pair.Left.StandardFeatures(3).Contains(v) && paired.Pair.Right.StandardFeatures(3).Contains(v));

        /// <summary>
        /// The command id of a feature's value in the app's feature table of the instruments' platform.
        /// </summary>
        private static byte CommandId(string feature, string value)
        {
            var table = new FeatureDatabaseSession();
            table.PerformQueryForPlatform(ProductInformationPlatform.Palpatine6, ProductInformationFormFactor.RIE, new List<uint> { 0 });
            return table.GetFeatureValueCommandIdForFeatureName(ProductInformationPlatform.Palpatine6, feature, value, 0);
        }
    }
}
