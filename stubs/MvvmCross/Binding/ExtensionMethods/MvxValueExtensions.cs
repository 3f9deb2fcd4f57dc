// Stand-in for MvvmCross 5.1 (not served): value conversions the binding layer applies.
using System;
using System.Globalization;

namespace MvvmCross.Binding.ExtensionMethods
{
    public static class MvxValueExtensions
    {
        /// <summary>
        /// Truth of a bound value: null is false, a number is true when not zero, a string when it
        /// is not empty (and not "false"), any other object is true.
        /// </summary>
        public static bool ConvertToBoolean(this object value)
        {
            switch (value)
            {
                case null:
                    return false;
                case bool b:
                    return b;
                case string s:
                    return s.Length != 0 && !bool.FalseString.Equals(s, StringComparison.OrdinalIgnoreCase);
                case IConvertible c when value.GetType().IsPrimitive || value is decimal || value is Enum:
                    return c.ToDouble(CultureInfo.InvariantCulture) != 0;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The value in a form the property type accepts: null becomes the type's default, a value
        /// of the type is kept, strings and enums are made from text or numbers, numbers are
        /// converted; a value that cannot be converted is handed on unchanged.
        /// </summary>
        public static object MakeSafeValue(this Type propertyType, object value)
        {
            if (propertyType == null)
            {
                return value;
            }
            if (value == null)
            {
                return propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null
                    ? Activator.CreateInstance(propertyType)
                    : null;
            }
            if (propertyType.IsInstanceOfType(value))
            {
                return value;
            }
            if (propertyType == typeof(string))
            {
                return value.ToString();
            }
            var type = Nullable.GetUnderlyingType(propertyType) ?? propertyType;
            try
            {
                if (type == typeof(bool))
                {
                    return value.ConvertToBoolean();
                }
                if (type.IsEnum)
                {
                    return value is string text ? Enum.Parse(type, text, true) : Enum.ToObject(type, value);
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                MvxBindingTrace.Trace(MvvmCross.Platform.Platform.MvxTraceLevel.Warning,
                    "Cannot convert {0} to {1}: {2}", value, propertyType.Name, e.Message);
            }
            return value;
        }
    }
}
