/*
 * Calls each Android value converter directly with the invariant culture and checks what it
 * returns. The converters cover drawable names for connection lines and corners, the swap of
 * unselected icons for an animation, orientation, progress scaling, and colour with alpha.
 */
using System.Globalization;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Cross.Converters;
using Gandalf.ViewModels;
using MvvmCross.Platform.Converters;
using Xunit;

namespace Gandalf.Tests.Droid
{
    /// <summary>
    /// The value converters the Android views bind through.
    /// </summary>
    public class ConverterTests
    {
        /// <summary>
        /// The target type is object, because the tests compare results by value only.
        /// </summary>
        private static object Convert(IMvxValueConverter converter, object value, object parameter = null) =>
            converter.Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

        [Fact]
        public void ConnectionLinesAreDottedWhileTheyHaveAnIssue()
        {
            Assert.Equal("con_line_streamer_dotted", Convert(new DoubleConnectionDrawableNameValueConverter(), true));
            Assert.Equal("con_line_streamer", Convert(new DoubleConnectionDrawableNameValueConverter(), false));
        }

        [Fact]
        public void ASingleConnectionCornerIsPickedByItsSideOnly()
        {
            var converter = new SingleConnectionDrawableNameValueConverter();

            // Start picks the left corner and End the right one. GravityFlags.Left is a different
            // value from Start, so it matches neither side and yields an empty string.
            Assert.Equal("con_corner_left_up_dotted", Convert(converter, true, GravityFlags.Start));
            Assert.Equal("con_corner_right_up", Convert(converter, false, GravityFlags.End));
            Assert.Equal(string.Empty, Convert(converter, true, GravityFlags.Left));
        }

        [Fact]
        public void UnselectedIconsBecomeTheirAnimationsAndOthersPassThrough()
        {
            var converter = new DroidAnimateUnselectedValueConverter();

            Assert.Equal("@anim/indicator_label_anim", Convert(converter, "icon_radiobutton_s"));
            Assert.Equal("icon_home", Convert(converter, "icon_home"));
        }

        [Fact]
        public void OnlyAVerticalOrientationLaysOutVertically()
        {
            Assert.Equal(Orientation.Vertical, Convert(new OrientationValueConverter(), GNOrientation.Vertical));
            Assert.Equal(Orientation.Horizontal, Convert(new OrientationValueConverter(), GNOrientation.Horizontal));
        }

        [Fact]
        public void ProgressTurnsFromPercentIntoAFractionAndFromAFractionIntoALevel()
        {
            // A percentage of 45 becomes the fraction 0.45.
            Assert.Equal(0.45, Convert(new IntProgressToPercentageValueConverter(), 45));
            // The fraction is multiplied by 10000 and truncated: 0.45678 gives 4567.8, which
            // becomes 4567 rather than 4568.
            Assert.Equal(4567, Convert(new DoubleProgressToIntValueConverter(), 0.45678));
        }

        [Fact]
        public void ColorsKeepTheirAlpha()
        {
            var color = (Android.Graphics.Color)Convert(new DroidColorFromColorValueConverter(), GNColor.FromHex("#80112233"));

            // The hex string is read in ARGB order, so 0x80 is the alpha and 0x11, 0x22, 0x33 are
            // red, green and blue.
            Assert.Equal(new byte[] { 0x80, 0x11, 0x22, 0x33 }, new[] { color.A, color.R, color.G, color.B });
        }
    }
}
