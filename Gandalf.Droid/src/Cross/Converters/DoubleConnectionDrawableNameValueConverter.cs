/*
 * Maps a boolean to a drawable resource name: true selects "con_line_streamer_dotted", false
 * "con_line_streamer".
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace Gandalf.Droid.Cross.Converters
{
    public class DoubleConnectionDrawableNameValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return value ? "con_line_streamer_dotted" : "con_line_streamer";
        }
    }
}
