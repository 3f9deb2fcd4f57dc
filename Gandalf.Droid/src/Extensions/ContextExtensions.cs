/*
 * Converts dp and sp sizes to pixels from the context's display metrics, and loads drawables by
 * resource name. TextViewExtensions uses GetPxValue for line spacing and indents. Drawable lookup
 * first gets an id from DrawableHelper, then loads it through ResourcesCompat.
 */
namespace Gandalf.Droid.Extensions
{
    using System;

    using Android.Content;
    using Android.Graphics.Drawables;
    using Android.Support.V4.Content.Res;
    using Android.Util;

    using MvvmCross.Binding;
    using MvvmCross.Platform;
    using MvvmCross.Platform.Platform;


    public static class ContextExtensions
    {
        /// <summary>
        /// Example: 16 dp at density 2.0 gives 32 px; the value is truncated, not rounded.
        /// </summary>
        public static int GetPxValue(this Context context, float dpValue)
        {
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dpValue, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// The int overload gives the same truncated result as the float one; for example, 10 dp at
        /// density 1.5 gives 15 px.
        /// </summary>
        public static int GetPxValue(this Context context, int dpValue)
        {
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dpValue, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Unlike GetPxValue, this keeps the float and uses the sp unit, which also follows the
        /// user's font scale: 14 sp at density 2 and font scale 1.15 gives 32.2.
        /// </summary>
        public static float ToPxTextSize(this Context context, int spValue)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Sp, spValue, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Returns null for a blank name or an unknown drawable; lookup uses the lower-cased name.
        /// </summary>
        public static Drawable GetDrawableByResourceName(this Context context, string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }
                
            var imageDrawableId = DrawableHelper.GetDrawableId(resourceName.ToLower());
            
            // An id of zero means not found. The trace logs the name as passed in, not the
            // lower-cased form used for lookup.
            if (imageDrawableId == 0)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Couldn't find image drawable with name: {0}.", resourceName);
                return null;
            }

            // No theme is passed, so the drawable is loaded from resources alone.
            return ResourcesCompat.GetDrawable(context.Resources, imageDrawableId, null);
        }
    }
}
