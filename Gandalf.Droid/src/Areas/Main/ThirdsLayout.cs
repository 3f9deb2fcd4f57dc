/*
 * Stacks exactly two children vertically: the first on top with about four sevenths of the height,
 * and the second below with the rest, enlarged when it needs more. Children are sized here only
 * when there are two and the height spec is exact; layout places nothing unless there are two.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Areas.Main
{
    public class ThirdsLayout : ViewGroup
    {
        public ThirdsLayout(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {            
        }

        public ThirdsLayout(Context context) : base(context)
        {
        }

        public ThirdsLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ThirdsLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ThirdsLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            if (ChildCount != 2)
            {
                return;
            }
            var hLabel = GetChildAt(0);
            var vLabel = GetChildAt(1);

            var mode = MeasureSpec.GetMode(heightMeasureSpec);
            var size = MeasureSpec.GetSize(heightMeasureSpec);
            if (mode != MeasureSpecMode.Exactly)
            {
                return;
            }

            // Example at height 630: the second child is first measured with a hint of 350, which
            // is 630 minus its 4/9 share of 280. If it wants 200, the first child gets exactly
            // min(430, 360) = 360, and the second is then fixed at max(200, 280) = 280.
            vLabel.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(size - size * 4 / 9, MeasureSpecMode.Unspecified));
            hLabel.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(Math.Min(size - vLabel.MeasuredHeight, size * 4 / 7), MeasureSpecMode.Exactly));
            vLabel.Measure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(Math.Max(vLabel.MeasuredHeight, size * 4 / 9), MeasureSpecMode.Exactly));
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // Layout repeats the 4/7 split rather than reading the first child's height. In the
            // example, 360 leaves 270 for the bottom; the second child's 280 exceeds that, so the
            // top shrinks to 350 and the bottom gets 280.
            var width = right - left;
            var height = bottom - top;
            var hHeight = height * 4 / 7;
            var vHeight = height - hHeight;

            if (ChildCount != 2)
            {
                return;
            }

            var hLabel = GetChildAt(0);
            var vLabel = GetChildAt(1);
            if (vLabel.MeasuredHeight > vHeight)
            {
                hHeight = height - vLabel.MeasuredHeight;
                vHeight = height - hHeight;
            }
            hLabel.Layout(0, 0, width, hHeight);
            vLabel.Layout(0, hHeight, width, height);
        }
    }
}
