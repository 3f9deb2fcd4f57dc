/*
 * Fluent helpers that each set one FontStyle attribute (weight, text color, upper-casing or
 * horizontal alignment) and return the result, so calls chain, as in
 * style.Bolded().Colored(color).
 */
using Gandalf.ViewModels.Common;

namespace Gandalf
{
    public static class FontStyleExtensions
    {
        public static FontStyle Bolded(this FontStyle fs)
        {
            FontStyle result = fs;
            result.Weight = "Bold";
            return result;
        }

        public static FontStyle Colored(this FontStyle fs, GNColor color)
        {
            FontStyle result = fs;
            result.TextColor = color;

            return result;
        }

        public static FontStyle NormalCased(this FontStyle fs)
        {
            FontStyle result = fs;
            // With ForceToUpperCase off, the text keeps its own casing.
            result.ForceToUpperCase = false;

            return result;
        }

        public static FontStyle Aligned(this FontStyle fs, Alignment horizontalAligment)
        {
            FontStyle result = fs;
            result.HorizontalAlignment = horizontalAligment;

            return result;
        }
    }
}
