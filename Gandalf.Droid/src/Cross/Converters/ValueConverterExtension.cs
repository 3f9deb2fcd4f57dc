/*
 * Lets a fluent binding name its converter by type: the type name with every "ValueConverter"
 * removed is passed to WithConversion, and the same description is returned for chaining.
 */
using System;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platform.WeakSubscription;

namespace Gandalf.Droid.Cross.Converters
{
    public static class ValueConverterExtension
    {
        const string ValueConverter = "ValueConverter";

        public static MvxFluentBindingDescription<TTarget, TSource> SetValueConverter<TTarget, TSource>(this MvxFluentBindingDescription<TTarget, TSource> mvxFluentBindingDescription, Type converterClass)
        where TTarget : class
        where TSource : class
        {
            // For example, typeof(OrientationValueConverter) gives "Orientation".
            mvxFluentBindingDescription.WithConversion(converterClass.Name.Replace(ValueConverter, string.Empty));

            return mvxFluentBindingDescription;
        }
    }
}
