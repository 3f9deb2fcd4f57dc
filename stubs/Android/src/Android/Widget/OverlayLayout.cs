// Stand-in for Mono.Android (not served): the plain placing that the host's frame and relative layouts share.
using System;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Each child at the top left of its parent, inside the padding and its margins; the parent as
    /// big as its biggest child.
    /// </summary>
    internal static class OverlayLayout
    {
        public static void Measure(ViewGroup parent, int widthMeasureSpec, int heightMeasureSpec, Action<int, int> setMeasuredDimension)
        {
            int width = 0, height = 0;
            for (var i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }

                var lp = child.LayoutParameters as ViewGroup.MarginLayoutParams;
                var horizontalMargins = (lp?.LeftMargin ?? 0) + (lp?.RightMargin ?? 0);
                var verticalMargins = (lp?.TopMargin ?? 0) + (lp?.BottomMargin ?? 0);
                child.Measure(
                    ViewGroup.GetChildMeasureSpec(widthMeasureSpec, parent.PaddingLeft + parent.PaddingRight + horizontalMargins, child.LayoutParameters?.Width ?? ViewGroup.LayoutParams.WrapContent),
                    ViewGroup.GetChildMeasureSpec(heightMeasureSpec, parent.PaddingTop + parent.PaddingBottom + verticalMargins, child.LayoutParameters?.Height ?? ViewGroup.LayoutParams.WrapContent));
                width = Math.Max(width, child.MeasuredWidth + horizontalMargins);
                height = Math.Max(height, child.MeasuredHeight + verticalMargins);
            }

            setMeasuredDimension(
                View.ResolveSize(Math.Max(width + parent.PaddingLeft + parent.PaddingRight, parent.MinimumWidth), widthMeasureSpec),
                View.ResolveSize(Math.Max(height + parent.PaddingTop + parent.PaddingBottom, parent.MinimumHeight), heightMeasureSpec));
        }

        public static void Layout(ViewGroup parent)
        {
            for (var i = 0; i < parent.ChildCount; i++)
            {
                // Gone children are laid out too in this stub, unlike Android's frame layout,
                // which skips them.
                var child = parent.GetChildAt(i);
                var lp = child.LayoutParameters as ViewGroup.MarginLayoutParams;
                var x = parent.PaddingLeft + (lp?.LeftMargin ?? 0);
                var y = parent.PaddingTop + (lp?.TopMargin ?? 0);
                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
            }
        }
    }
}
