/*
 * Converter that negates a bound boolean; the static Converter instance can be shared because the
 * class holds no state.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace Gandalf.Droid.Cross.Converters
{
    public class BoolInversionConverter : MvxValueConverter<bool, bool>
    {
        public static readonly BoolInversionConverter Converter = new BoolInversionConverter();

        protected override bool Convert(bool input, Type targetType, object parameter, CultureInfo culture)
        {
            return !input;
        }
    }
}
