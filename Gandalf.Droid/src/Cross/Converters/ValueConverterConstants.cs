/*
 * Holds string names for value converters. Each value comes from nameof and equals its member
 * name, so renaming a member changes the name that any code using it refers to.
 */
namespace Gandalf.Droid.Cross.Converters
{
    public static class ValueConverterConstants
    {
        public const string DroidAnimateUnselected = nameof(DroidAnimateUnselected);
        public const string DroidColorFromColor = nameof(DroidColorFromColor);
        public const string StringToTypeface = nameof(StringToTypeface);
        public const string AlignmentToGravityFlags = nameof(AlignmentToGravityFlags);
        public const string DpToIntPx = nameof(DpToIntPx);
        public const string DpToFloatPx = nameof(DpToFloatPx);
        public const string IntProgressToPercentage = nameof(IntProgressToPercentage);
        public const string InvertedVisibility = nameof(InvertedVisibility);

        /// <summary>
        /// These three keys follow the same nameof pattern as the ones above, so each string is
        /// simply the member's name.
        /// </summary>
        public const string ConnectivityColorIssue = nameof(ConnectivityColorIssue);
        public const string DoubleConnectionDrawableName = nameof(DoubleConnectionDrawableName);
        public const string SingleConnectionDrawableName = nameof(SingleConnectionDrawableName);
    }
}
