/*
 * MvvmCross value converters that turn bound view-model values into Android view values. They
 * cover dp to pixels, font names to typefaces, alignment to gravity, progress scaling and
 * connector drawable names.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;
using MvvmCross.Platform.Converters;

namespace Gandalf.Droid.Cross.Converters
{
    public class DpToIntPxValueConverter : MvxValueConverter<float, int>
    {
        protected override int Convert(float value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding parameter must be a Context; a null parameter or another type throws.
            // The int cast truncates, so 10.3 dp at density 1.5 gives 15.45 and then 15.
            var context = (Context)parameter;
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, value, context.Resources.DisplayMetrics);
        }
    }

    public class DpToFloatPxValueConverter : MvxValueConverter<float, float>
    {
        protected override float Convert(float value, Type targetType, object parameter, CultureInfo culture)
        {
            var context = (Context)parameter;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, value, context.Resources.DisplayMetrics);
        }
    }

    public class StringToTypefaceValueConverter : MvxValueConverter<string, Typeface>
    {
        protected override Typeface Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return TypefaceHelper.GetTypefaceFromString(value);
        }
    }

    public class AlignmentToGravityFlagsValueConverter : MvxValueConverter<Alignment, GravityFlags>
    {
        protected override GravityFlags Convert(Alignment value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToGravityFlags();
        }
    }

    public class IntProgressToPercentageValueConverter : MvxValueConverter<int, double>
    {
        protected override double Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            // Floating-point division with no clamping: 50 gives 0.5 and 150 gives 1.5.
            return value / (100D);
        }
    }

    public class DoubleProgressToIntValueConverter : MvxValueConverter<double, int>
    {
        protected override int Convert(double value, Type targetType, object parameter, CultureInfo culture)
        {
            // Scales by 10000 and truncates toward zero, so 0.25 gives 2500 and 0.99995 gives
            // 9999.
            return (int)(value * 10000D);
        }
    }

    public class SingleConnectionDrawableNameValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is unboxed as GravityFlags, so any other non-null type throws. Only
            // exact Start or End match; combined flags fall through to an empty string.
            if (parameter != null)
            {
                var gravity = (GravityFlags)parameter;
                if (gravity == GravityFlags.Start)
                {
                    return value ? "con_corner_left_up_dotted" : "con_corner_left_up";
                }

                if (gravity == GravityFlags.End)
                {
                    return value ? "con_corner_right_up_dotted" : "con_corner_right_up";
                }
            }

            return string.Empty;
        }
    }
}
