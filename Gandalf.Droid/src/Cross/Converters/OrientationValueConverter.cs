/*
 * Converts the view model's GNOrientation to an Android widget Orientation: Vertical maps to
 * Vertical, and every other GNOrientation value maps to Horizontal.
 */
using System;
using System.Globalization;
using Android.Widget;
using Gandalf.ViewModels;
using MvvmCross.Platform.Converters;

namespace Gandalf.Droid.Cross.Converters
{
    public class OrientationValueConverter : MvxValueConverter<GNOrientation, Orientation>
    {
        protected override Orientation Convert(GNOrientation value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == GNOrientation.Vertical)
                return Orientation.Vertical;

            return Orientation.Horizontal;
        }
    }
}
