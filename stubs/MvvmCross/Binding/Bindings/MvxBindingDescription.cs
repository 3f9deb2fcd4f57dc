// Stand-in for MvvmCross 5.1 (not served): what one binding joins.
using MvvmCross.Platform.Converters;

namespace MvvmCross.Binding.Bindings
{
    public class MvxBindingDescription
    {
        /// <summary>
        /// The view property (or custom binding name).
        /// </summary>
        public string TargetName { get; set; }

        /// <summary>
        /// Dotted property path from the data context ("A.B"); empty for the data context itself.
        /// </summary>
        public string SourcePath { get; set; }

        public IMvxValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        /// <summary>
        /// Given to the view while the path cannot be followed to its end.
        /// </summary>
        public object FallbackValue { get; set; }

        public MvxBindingMode Mode { get; set; }
    }
}
