/*
 * Page transformer that shrinks and fades pages as they move away from the center, with its three
 * limits read from dimension resources.
 */
using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Shared.ViewPagerTransformers
{
    public class FadeScaleTransformer : Java.Lang.Object, ViewPager.IPageTransformer
    {
        private readonly float MinScale;
        private readonly float MinAlpha;
        private readonly float ScaleSpeed;

        public FadeScaleTransformer(Context context)
        {
            // Each value is read raw as a float from a dimension resource; the same TypedValue is
            // reused for all three reads.
            TypedValue outValue = new TypedValue();
            context.Resources.GetValue(Resource.Dimension.transformer_min_scale, outValue, true);
            MinScale = outValue.Float;

            context.Resources.GetValue(Resource.Dimension.transformer_min_alpha, outValue, true);
            MinAlpha = outValue.Float;

            context.Resources.GetValue(Resource.Dimension.transformer_scale_speed, outValue, true);
            ScaleSpeed = outValue.Float;
        }

        public virtual void TransformPage(View view, float position)
        {
            // The floor uses MinScale. With ScaleSpeed 0.5 and position 0.5, the
            // factor is max(MinScale, 0.75).
            var scaleFactor = System.Math.Max(MinScale, 1 - System.Math.Abs(position) * ScaleSpeed);

            if (-1 <= position && position <= 1)
            {
                // Modify the default slide transition to shrink the page as well
                view.Alpha = MinAlpha + (scaleFactor - MinScale) / (1 - MinScale) * (1 - MinAlpha);
                view.ScaleY = scaleFactor;
                view.ScaleX = scaleFactor;
            }
            else
            {
                // Pages more than one page width away get the floor values directly.
                view.Alpha = MinAlpha;
                view.ScaleY = MinScale;
                view.ScaleX = MinScale;
            }
        }
    }
}
