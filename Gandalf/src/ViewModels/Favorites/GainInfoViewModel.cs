/*
 * Builds a display-only gain readout from a title and a slider value: a title label, a slider
 * preset to that value in fixed theme colours, and a label showing the value in decibels. All
 * three are built once in the constructor, so the dB text does not follow later changes to Slider.
 */
using System;
using Gandalf.ViewModels.Common;
using Gandalf.Classes;
using Gandalf.Home;

namespace Gandalf.ViewModels.Favorites
{
    /// <summary>
    /// Read-only gain display: a slider fixed at the given value plus a dB label.
    /// </summary>
    public class GainInfoViewModel
    {
        /// <summary>
        /// Instance field initialisers run before the constructor body, so LightFontStyles is
        /// already set when the labels read it.
        /// </summary>
        private IFontStyles LightFontStyles = SharedThemeManager.LightTheme.FontStyles;

        public GainInfoViewModel(StringsIds title, float value)
        {
            DbLabel = new LabelViewModel
            {
                Text = new StringsIds(UITestIDs.GainValuedB, GetGainValueAsInt(value)),
                FontStyle = LightFontStyles.SmartButtonActiveCenter,
            };

            Slider = new SliderViewModel
            {
                Value = value,
                BackgroundColor = SharedThemeManager.LightTheme.Element,
                BackgroundEndColor = SharedThemeManager.LightTheme.Element,
                HighlightedColor = SharedThemeManager.LightTheme.Divider,
                ThumbColor = SharedThemeManager.LightTheme.Element,
                DisabledColor = SharedThemeManager.LightTheme.Element,
                StrokeColor = SharedThemeManager.LightTheme.Element,
                ShadowColor = GNColor.Empty,
            };

            TitleLabel = new LabelViewModel { Text = title, FontStyle = LightFontStyles.SmartButtonActiveCenter };
        }

        /// <summary>
        /// Math.Round rounds halves to even by default: 0.125 gives 12*0.125 = 1.5, rounded to 2,
        /// so 4 dB; 0.375 gives 4.5, rounded to 4, so 2 dB.
        /// </summary>
        private string GetGainValueAsInt(float value)
        {
            // Maps the slider value to dB: 0 gives 6 dB, 0.5 gives 0 dB, 1 gives -6 dB; 12*value
            // is rounded before subtracting.
            var decibel = 6 - (int)Math.Round(12 * value);
            return decibel + " dB";
        }

        public LabelViewModel DbLabel { get; set; }

        public SliderViewModel Slider { get; set; }

        public LabelViewModel TitleLabel { get; set; }
    }
}
