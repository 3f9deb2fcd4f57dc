/*
 * Maps a bound boolean to an Android color taken from the light theme only: true gives the Brand
 * color, false the Background3 color.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Cross.Converters
{
    public class ConnectivityColorIssueValueConverter : MvxValueConverter<bool, Android.Graphics.Color>
    {
        protected override Android.Graphics.Color Convert(bool value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value)
                return SharedThemeManager.LightTheme.Brand.ToDroidColor();

            return SharedThemeManager.LightTheme.Background3.ToDroidColor();
        }
    }
}
