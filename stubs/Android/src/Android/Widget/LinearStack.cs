// Stand-in for Mono.Android (not served): the plain placing that the host's linear layout and recycler view share.
using System;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Children follow each other in a row or a column, each at its measured size and inside its
    /// margins; the parent is as long as all of them and as wide as the widest.
    /// </summary>
    internal static class LinearStack
    {
        public static void Measure(ViewGroup parent, bool vertical, int widthMeasureSpec, int heightMeasureSpec, Action<int, int> setMeasuredDimension)
        {
            int along = 0, across = 0;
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
                    ViewGroup.GetChildMeasureSpec(widthMeasureSpec, parent.PaddingLeft + parent.PaddingRight + horizontalMargins + (vertical ? 0 : along), child.LayoutParameters?.Width ?? ViewGroup.LayoutParams.WrapContent),
                    ViewGroup.GetChildMeasureSpec(heightMeasureSpec, parent.PaddingTop + parent.PaddingBottom + verticalMargins + (vertical ? along : 0), child.LayoutParameters?.Height ?? ViewGroup.LayoutParams.WrapContent));
                var w = child.MeasuredWidth + horizontalMargins;
                var h = child.MeasuredHeight + verticalMargins;
                along += vertical ? h : w;
                across = Math.Max(across, vertical ? w : h);
            }

            var width = (vertical ? across : along) + parent.PaddingLeft + parent.PaddingRight;
            var height = (vertical ? along : across) + parent.PaddingTop + parent.PaddingBottom;
            setMeasuredDimension(
                View.ResolveSize(Math.Max(width, parent.MinimumWidth), widthMeasureSpec),
                View.ResolveSize(Math.Max(height, parent.MinimumHeight), heightMeasureSpec));
        }

        public static void Layout(ViewGroup parent, bool vertical)
        {
            var x = parent.PaddingLeft;
            var y = parent.PaddingTop;
            for (var i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }

                var lp = child.LayoutParameters as ViewGroup.MarginLayoutParams;
                var left = x + (lp?.LeftMargin ?? 0);
                var top = y + (lp?.TopMargin ?? 0);
                child.Layout(left, top, left + child.MeasuredWidth, top + child.MeasuredHeight);
                if (vertical)
                {
                    y = top + child.MeasuredHeight + (lp?.BottomMargin ?? 0);
                }
                else
                {
                    x = left + child.MeasuredWidth + (lp?.RightMargin ?? 0);
                }
            }
        }
    }
}
