/*
 * Binding converter that returns the opposite of its boolean input, so true becomes false and
 * false becomes true.
 */
namespace Gandalf.Converters
{
    using System;
    using MvvmCross.Platform.Converters;

    /// <summary>
    /// Inverts a boolean value.
    /// </summary>
    public class NegationValueConverter : MvxValueConverter<bool, bool>
    {
        /// <inheritdoc/>
        protected override bool Convert(bool value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !value;
        }
    }
}
