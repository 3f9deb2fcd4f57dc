/*
 * Places and measures Android views by hand. The measure helpers build MeasureSpecs from sizes and
 * modes and call Measure. Most layout helpers compute left, top, right and bottom from
 * MeasuredWidth and MeasuredHeight and then call Layout, so a view must be measured before it is
 * laid out, or its measured size reads as zero. The class also tints backgrounds and swaps the
 * scrollbar thumb through reflection.
 */
namespace Gandalf.Droid.Extensions
{
    using System;

    using Android.Content;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Views;

    using Gandalf.Helpers;

    using global::Common.Logging;

    using Java.Lang;
    using Java.Lang.Reflect;

    using Shared.ViewControls.Base;

    public static class ViewExtensions
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger(typeof(ViewExtensions));

        public static void TintBackgroundDrawable(this View view, Color color)
        {
            // SrcAtop paints the color only where the background is drawn, so the drawable keeps
            // its shape and transparency.
            view.Background.SetColorFilter(color, PorterDuff.Mode.SrcAtop);
        }

        public static void SetScrollbarDrawable(this View view, Drawable drawable)
        {
            /*android.widget.TextView#setVerticalScrollBarEnabled(true)
             then
            android.view.View.ViewDrawable/ViewScrollCache.ScrollBarDrawable.setVerticalThumbDrawable(yourdrawable);*/
            try
            {
                // Reaches a hidden framework field by reflection to change the scrollbar thumb;
                // any failure is logged and ignored, so the default thumb stays.
                var mScrollCacheField = Class.FromType(typeof(View)).GetDeclaredField("mScrollCache");
                // The field is private, so it must be made accessible before Get can read it.
                mScrollCacheField.Accessible = true;

                // The scroll cache's runtime class is used to find the nested scrollBar field.
                var mScrollCache = mScrollCacheField.Get(view);
                var scrollBarField = mScrollCache.Class.GetDeclaredField("scrollBar");

                scrollBarField.Accessible = true;
                var scrollBar = scrollBarField.Get(mScrollCache);

                // The method is looked up by its Drawable parameter type, so the matching
                // signature is found.
                var method = scrollBar.Class.GetDeclaredMethod("setVerticalThumbDrawable", Class.FromType(typeof(Drawable)));

                method.Accessible = true;

                method.Invoke(scrollBar, drawable);
            }
            catch (System.Exception e)
            {
                logger.Error(e, "Exception thrown in ViewExtensions.SetScrollbarDrawable");
            }
        }

        /// <summary>
        /// Gone views are skipped unless asked for, so hidden children keep their old bounds.
        /// </summary>
        public static void GNLayout(this View view, int l, int t, int r, int b, bool layoutIfVisibilityIsGone = false)
        {
            // Only Gone is checked; visible and invisible views are always laid out.
            if (!layoutIfVisibilityIsGone && view.Visibility == ViewStates.Gone)
            {
                return;
            }

            view.Layout(l, t, r, b);
        }

        /// <summary>
        /// Chooses where LayoutCenter puts the view relative to alignToView. None keeps plain
        /// centring.
        /// </summary>
        public enum LayoutAlignment
        {
            None,
            Above,
            Below
        };
        /// <summary>
        /// Example: a parent 400 wide and a view 101 wide give l 150 (200 - 50) and r 250. Integer
        /// halving drops the odd pixel, so the laid-out width is 100.
        /// </summary>
        public static void LayoutCenter(this View view, View parentView, View alignToView = null, LayoutAlignment alignment = LayoutAlignment.None)
        {
            // Abs keeps the top-left from going negative when the view is bigger than the parent,
            // but it then no longer centres; right and bottom are not clamped.
            var l = System.Math.Abs((parentView.MeasuredWidth / 2) - (view.MeasuredWidth / 2));
            var t = System.Math.Abs((parentView.MeasuredHeight / 2) - (view.MeasuredHeight / 2));
            var r = (parentView.MeasuredWidth / 2) + (view.MeasuredWidth / 2);
            var b = (parentView.MeasuredHeight / 2) + (view.MeasuredHeight / 2);

            // Alignment changes only top and bottom; horizontal centring is kept. With alignToView
            // set but alignment None, the view stays centred.
            if (alignToView != null)
            {
                if (alignment == LayoutAlignment.Above)
                {
                    // Above: the view ends at alignToView's top. For example, top 300 and height
                    // 100 give 200 to 300.
                    t = System.Math.Abs(alignToView.Top - view.MeasuredHeight);
                    b = alignToView.Top ;
                }

                if (alignment == LayoutAlignment.Below)
                {
                    // Below: the view starts at alignToView's bottom. Top and Bottom are
                    // alignToView's own coordinates, used as they are.
                    t = alignToView.Bottom;
                    b = alignToView.Bottom + view.MeasuredHeight;
                    // When aligned below, the bottom is clamped to the parent's height, so the
                    // view may be shortened.
                    b = b > parentView.MeasuredHeight ? parentView.MeasuredHeight : b;
                }
            }
            view.Layout(l, t, r, b);
        }

        public static void LayoutFromPosition(this View view, int xPosition, int yPosition)
        {
            // The view keeps its measured size, with its top-left corner at the given point.
            view.Layout(xPosition, yPosition, xPosition + view.MeasuredWidth, yPosition + view.MeasuredHeight);
        }

        public static void LayoutWithMargins(this View view, int leftRightMargin, int TopBottomMargin, int maxWidth, int maxHeight)
        {
            // Ignores the measured size and fills the area minus the margins. For example, margin
            // 16 in a width of 360 gives 16 to 344.
            view.Layout(leftRightMargin, TopBottomMargin, maxWidth - leftRightMargin, maxHeight - TopBottomMargin);
        }
        
        public static void LayoutCenterVertical(this View view, int xPosition, int parentHeight, int yOffset = 0)
        {
            // A positive yOffset moves the centred view down. For example, parent 500, view 100
            // and offset 10 give top 210.
            var yTop = parentHeight / 2 - view.MeasuredHeight / 2 + yOffset;
            view.Layout(xPosition, yTop, xPosition + view.MeasuredWidth, yTop + view.MeasuredHeight);
        }

        public static void LayoutCenterHorizontal(this View view, int yTop, int parentWidth, int xOffset = 0)
        {
            // For example, parent 300, view 101 and offset 0 give left 100 (150 - 50).
            var xPosition = parentWidth / 2 - view.MeasuredWidth / 2 + xOffset;
            view.Layout(xPosition, yTop, xPosition + view.MeasuredWidth, yTop + view.MeasuredHeight);
        }

        /// <summary>
        /// Centres vertically only and stretches the view across the full parent width.
        /// </summary>
        public static void LayoutCenter(this View view, int parentHeight, int parentWidth)
        {
            var yPosition = parentHeight / 2 - view.MeasuredHeight / 2;
            view.Layout(0, yPosition, parentWidth, yPosition + view.MeasuredHeight);
        }

        /// <summary>
        /// The width is exact and the height unbounded; exceptions are swallowed by CatchAll.
        /// </summary>
        public static void MeasureExactWidth(this View view, int width, int height)
        {
            ExceptionHelper.CatchAll(() =>
            {
                // Under Unspecified, the height size is passed but acts only as a hint.
                view.Measure(View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Unspecified));
            });
        }

        public static void MeasureExactWidthAndHeight(this View view, int width, int height)
        {
            // Both modes are Exactly, so the view is asked for exactly these sizes, whatever its
            // layout params say.
            view.Measure(View.MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
        }

        public static void MeasureWithSpec(this View view, MeasureSpecContainer measureSpecContainer, MeasureSpecMode widthMeasureSpecMode, MeasureSpecMode heightMeasureSpecMode)
        {
            // Forwards the container's Width and Height to the int overload, so each axis keeps
            // its own mode.
            view.MeasureWithSpec(measureSpecContainer.Width, widthMeasureSpecMode, measureSpecContainer.Height, heightMeasureSpecMode);
        }

        public static void MeasureWithSpec(this View view, int widthSize, MeasureSpecMode widthMeasureSpecMode, int heightSize, MeasureSpecMode heightMeasureSpecMode)
        {
            // MakeMeasureSpec packs the mode into the top two bits and the size into the rest, so
            // sizes must fit in 30 bits.
            view.Measure(View.MeasureSpec.MakeMeasureSpec(widthSize, widthMeasureSpecMode), View.MeasureSpec.MakeMeasureSpec(heightSize, heightMeasureSpecMode));
        }

        public static void SetTestIdentifier(this View view, string testIdentifier)
        {
        }
    }
}
