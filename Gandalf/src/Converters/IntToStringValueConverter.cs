namespace Gandalf.Converters
{
    using System;
    using MvvmCross.Platform.Converters;

    /// <summary>
    /// Value converter translates a int to a string.
    /// </summary>
    public class IntToStringValueConverter : MvxValueConverter<int, string>
    {
        /// <inheritdoc/>
        protected override string Convert(int value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Culture is ignored. int.ToString uses the current thread culture, not the one passed
            // in.
            return value.ToString();
        }
    }
}
