/*
 * Turns a border background view model into a bottom-border drawable for binding, passing its fill
 * and border colors to the shared background factory.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;
using Android.Graphics.Drawables;
using Android.App;
using Gandalf.ViewModels.Common;
using Gandalf.Droid.Shared.Graphics;

namespace Gandalf.Droid.Cross.Converters
{
    public class TmpValueConverter : MvxValueConverter<BorderBackgroundViewModel, Drawable>
    {
        /// <summary>
        /// The value must not be null, since its colors are read before the factory is called.
        /// </summary>
        protected override Drawable Convert(BorderBackgroundViewModel value, Type targetType, object parameter, CultureInfo culture)
        {
            // Uses the application context because the converter gets no view or activity context.
            return BorderBackgroundFactory.BottomBackground(value.FillColor, value.BorderColor, Application.Context);
        }
    }
}
