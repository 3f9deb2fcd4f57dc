/*
 * Page transformer that fades pages: the page exactly at position 0 animates to full alpha over
 * 200 ms, and every other page, including one partly on screen during a swipe, animates to 0.
 */
using System;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Shared.ViewPagerTransformers
{
    public class CrossFadeTransformer : Java.Lang.Object, ViewPager.IPageTransformer
    {
        public float MinScale { get; set; }
        public float MinAlpha { get; set; }
        public float ScaleSpeed { get; set; }
        public void TransformPage(View page, float position)
        {
            if (System.Math.Abs(position) < float.Epsilon)
            {
                page.Animate().Alpha(1.0f).SetDuration(200).Start();
            }
            else
            {
                page.Animate().Alpha(0.0f).SetDuration(200).Start();
            }

        }
    }
}
