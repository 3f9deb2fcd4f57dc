/*
 * Converts the shared GNColor type to an Android Color by copying its four components.
 */
using System;
using System.Globalization;
using Android.Graphics;
using MvvmCross.Platform.Converters;

namespace Gandalf.Droid.Cross.Converters
{
    public class DroidColorFromColorValueConverter : MvxValueConverter<GNColor, Color>
    {
        protected override Color Convert(GNColor value, Type targetType, object parameter, CultureInfo culture)
        {
            // Components are passed in red, green, blue, alpha order, which the Color constructor
            // expects.
            var color = new Color(value.Red, value.Green, value.Blue, value.Alpha);

            return color;
        }
    }
}
