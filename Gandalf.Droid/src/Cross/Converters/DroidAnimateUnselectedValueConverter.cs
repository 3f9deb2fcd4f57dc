/*
 * Maps three drawable names to animation resource references for binding. Any other string,
 * including null, passes through unchanged.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace Gandalf.Droid.Cross.Converters
{
    public class DroidAnimateUnselectedValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Comparisons are exact, ordinal and case-sensitive.
            if (value == "icon_radiobutton_s")
            {
                return "@anim/indicator_label_anim";
            }

            if (value == "spinner_medium")
            {
                return "@anim/spinner_anim";
            }

            if (value == "progress_small")
            {
                return "@anim/trusted_bond_connection_anim";
            }

            return value;
        }
    }
}
