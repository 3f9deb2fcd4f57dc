/*
 * Fluent helpers for building layout parameters in code. Each Add method creates a RelativeLayout,
 * LinearLayout or FrameLayout params object, assigns it to the view and returns it, so the Append
 * methods can chain rules, margins and gravity onto the same instance. Because the object is
 * already attached, every Append call changes the view's layout directly. A typical chain is
 * view.AddRelativeLayoutParams().AppendRule(LayoutRules.CenterVertical).AppendMargins(start: 16).
 */
using Android.Views;
using Android.Widget;

namespace Gandalf.Droid.Extensions
{
    public static class LayoutParamsBuilderExtensions
    {
        /// <summary>
        /// Width and height default to WrapContent, and any LayoutParameters the view already had
        /// are replaced, not merged.
        /// </summary>
        public static RelativeLayout.LayoutParams AddRelativeLayoutParams(this View view, int width = ViewGroup.LayoutParams.WrapContent, int height = ViewGroup.LayoutParams.WrapContent)
        {
            var layoutParams = new RelativeLayout.LayoutParams(width, height);
            view.LayoutParameters = layoutParams;
            
            return layoutParams;
        }

        public static RelativeLayout.LayoutParams AppendRule(this RelativeLayout.LayoutParams layoutParams, LayoutRules verb)
        {
            layoutParams.AddRule(verb);
            return layoutParams;
        }
        /// <summary>
        /// The anchor is the id of a sibling view; for example, LayoutRules.Below with another
        /// view's id places this view under that view.
        /// </summary>
        public static RelativeLayout.LayoutParams AppendRule(this RelativeLayout.LayoutParams layoutParams, LayoutRules verb, int anchor)
        {
            layoutParams.AddRule(verb, anchor);
            return layoutParams;
        }

        /// <summary>
        /// All four margins are written on every call, so any argument left out resets that margin
        /// to 0: AppendMargins(top: 8) after AppendMargins(start: 16) leaves start at 0. Start and
        /// end follow the layout direction, so start is the right side in a right-to-left layout.
        /// </summary>
        public static RelativeLayout.LayoutParams AppendMargins(this RelativeLayout.LayoutParams layoutParams, int start = 0, int top = 0, int end = 0, int bottom = 0)
        {
            layoutParams.MarginStart = start;
            layoutParams.TopMargin = top;
            layoutParams.MarginEnd = end;
            layoutParams.BottomMargin = bottom;

            return layoutParams;
        }

        public static LinearLayout.LayoutParams AddLinearLayoutParams(this View view, int width = ViewGroup.LayoutParams.WrapContent, int height = ViewGroup.LayoutParams.WrapContent)
        {
            var layoutParams = new LinearLayout.LayoutParams(width, height);
            view.LayoutParameters = layoutParams;

            return layoutParams;
        }

        /// <summary>
        /// The weight shares out the parent's leftover space in proportion; a view with weight 2
        /// next to one with weight 1 gets two thirds of it.
        /// </summary>
        public static LinearLayout.LayoutParams AddLinearLayoutParams(this View view, int width, int height, int weight)
        {
            var layoutParams = new LinearLayout.LayoutParams(width, height, weight);
            view.LayoutParameters = layoutParams;

            return layoutParams;
        }

        public static LinearLayout.LayoutParams AppendMargins(this LinearLayout.LayoutParams layoutParams, int start = 0, int top = 0, int end = 0, int bottom = 0)
        {
            layoutParams.MarginStart = start;
            layoutParams.TopMargin = top;
            layoutParams.MarginEnd = end;
            layoutParams.BottomMargin = bottom;

            return layoutParams;
        }
        /// <summary>
        /// This gravity places the child inside its parent, and it defaults to Center when no value
        /// is given.
        /// </summary>
        public static LinearLayout.LayoutParams AppendGravity(this LinearLayout.LayoutParams layoutParams, GravityFlags gravity = GravityFlags.Center)
        {
            layoutParams.Gravity = gravity;

            return layoutParams;
        }

        public static global::Android.Widget.FrameLayout.LayoutParams AddFrameLayoutParams(this View view, int width, int height)
        {
            var layoutParams = new global::Android.Widget.FrameLayout.LayoutParams(width, height);
            view.LayoutParameters = layoutParams;

            return layoutParams;
        }

        public static global::Android.Widget.FrameLayout.LayoutParams AppendMargins(this global::Android.Widget.FrameLayout.LayoutParams layoutParams, int start = 0, int top = 0, int end = 0, int bottom = 0)
        {
            layoutParams.MarginStart = start;
            layoutParams.TopMargin = top;
            layoutParams.MarginEnd = end;
            layoutParams.BottomMargin = bottom;

            return layoutParams;
        }

        public static global::Android.Widget.FrameLayout.LayoutParams AppendGravity(this global::Android.Widget.FrameLayout.LayoutParams layoutParams, GravityFlags gravity)
        {
            layoutParams.Gravity = gravity;

            return layoutParams;
        }
    }
}
