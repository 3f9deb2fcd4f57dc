// Stand-in for Mono.Android (not served): the plain placing that the host's linear layout and recycler view share.
using System;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Children follow each other in a row or a column, each at its measured size and inside its
    /// margins; the parent is as long as all of them and as wide as the widest. The room left
    /// along the row or column (or lacking) is shared among the children with a weight, in
    /// proportion to it, as a linear layout shares it.
    /// </summary>
    internal static class LinearStack
    {
        public static void Measure(ViewGroup parent, bool vertical, int widthMeasureSpec, int heightMeasureSpec, Action<int, int> setMeasuredDimension)
        {
            var alongSpec = vertical ? heightMeasureSpec : widthMeasureSpec;
            var exactly = View.MeasureSpec.GetMode(alongSpec) == MeasureSpecMode.Exactly;
            var padding = vertical ? parent.PaddingTop + parent.PaddingBottom : parent.PaddingLeft + parent.PaddingRight;
            int along = 0, across = 0;
            var totalWeight = 0f;
            var skipped = false;
            for (var i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                {
                    continue;
                }

                var weight = Weight(child);
                totalWeight += weight;
                if (exactly && weight > 0 && Length(child, vertical) == 0)
                {
                    // Measured once its share is known.
                    along += Margins(child, vertical);
                    skipped = true;
                    continue;
                }

                Measure(parent, child, vertical, widthMeasureSpec, heightMeasureSpec, totalWeight > 0 ? 0 : along, null);
                along += Along(child, vertical);
                across = Math.Max(across, Across(child, vertical));
            }

            var excess = View.ResolveSize(along + padding, alongSpec) - along - padding;
            if (skipped || (totalWeight > 0 && excess != 0))
            {
                along = 0;
                across = 0;
                for (var i = 0; i < parent.ChildCount; i++)
                {
                    var child = parent.GetChildAt(i);
                    var weight = Weight(child);
                    if (child.Visibility == ViewStates.Gone)
                    {
                        continue;
                    }

                    if (weight > 0)
                    {
                        var share = (int)(weight * excess / totalWeight);
                        excess -= share;
                        totalWeight -= weight;
                        var measured = vertical ? child.MeasuredHeight : child.MeasuredWidth;
                        Measure(parent, child, vertical, widthMeasureSpec, heightMeasureSpec, 0,
                            Math.Max(0, exactly && Length(child, vertical) == 0 ? share : measured + share));
                    }

                    along += Along(child, vertical);
                    across = Math.Max(across, Across(child, vertical));
                }
            }

            var width = (vertical ? across : along) + parent.PaddingLeft + parent.PaddingRight;
            var height = (vertical ? along : across) + parent.PaddingTop + parent.PaddingBottom;
            setMeasuredDimension(
                View.ResolveSize(Math.Max(width, parent.MinimumWidth), widthMeasureSpec),
                View.ResolveSize(Math.Max(height, parent.MinimumHeight), heightMeasureSpec));
        }

        /// <summary>
        /// The child measured inside its margins and what is used along: at its own size, or at
        /// the length given it.
        /// </summary>
        private static void Measure(ViewGroup parent, View child, bool vertical, int widthMeasureSpec, int heightMeasureSpec, int used, int? length)
        {
            var width = ViewGroup.GetChildMeasureSpec(widthMeasureSpec, parent.PaddingLeft + parent.PaddingRight + Margins(child, false) + (vertical ? 0 : used), Size(child, false));
            var height = ViewGroup.GetChildMeasureSpec(heightMeasureSpec, parent.PaddingTop + parent.PaddingBottom + Margins(child, true) + (vertical ? used : 0), Size(child, true));
            if (length.HasValue)
            {
                var exact = View.MeasureSpec.MakeMeasureSpec(length.Value, MeasureSpecMode.Exactly);
                width = vertical ? width : exact;
                height = vertical ? exact : height;
            }

            child.Measure(width, height);
        }

        /// <summary>
        /// The size the child asks for; a weighted child of no length takes its content's first.
        /// </summary>
        private static int Size(View child, bool vertical)
        {
            var size = Length(child, vertical);
            return size == 0 && Weight(child) > 0 ? ViewGroup.LayoutParams.WrapContent : size;
        }

        private static float Weight(View child) => (child.LayoutParameters as LinearLayout.LayoutParams)?.Weight ?? 0;

        private static int Length(View child, bool vertical) =>
            (vertical ? child.LayoutParameters?.Height : child.LayoutParameters?.Width) ?? ViewGroup.LayoutParams.WrapContent;

        private static int Margins(View child, bool vertical)
        {
            var lp = child.LayoutParameters as ViewGroup.MarginLayoutParams;
            return vertical ? (lp?.TopMargin ?? 0) + (lp?.BottomMargin ?? 0) : (lp?.LeftMargin ?? 0) + (lp?.RightMargin ?? 0);
        }

        private static int Along(View child, bool vertical) => (vertical ? child.MeasuredHeight : child.MeasuredWidth) + Margins(child, vertical);

        private static int Across(View child, bool vertical) => (vertical ? child.MeasuredWidth : child.MeasuredHeight) + Margins(child, !vertical);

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
