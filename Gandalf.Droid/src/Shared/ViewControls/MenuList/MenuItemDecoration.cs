/*
 * Draws a divider under menu rows, leaving out headers and the rows right above them.
 * GetItemOffsets reserves the divider's intrinsic height below every non-header row. OnDraw later
 * paints into that gap, asking DoShowDivider about each child and placing the drawable with
 * DrawDivider.
 */
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;

using Gandalf.Droid.Shared.Graphics.Drawables;
using Gandalf.Droid.Shared.ViewControls.MenuList.Views;

namespace Gandalf.Droid.Shared.ViewControls.MenuList
{
    public class MenuItemDecoration : RecyclerView.ItemDecoration
    {
        private readonly ListDividerDrawable DividerDrawable;

        public MenuItemDecoration(Android.Content.Context context) : base()
        {
            DividerDrawable = new ListDividerDrawable(context);
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            // Headers get the base offsets, so no gap is reserved under them.
            if(view is MenuHeader)
            {
                base.GetItemOffsets(outRect, view, parent, state);
                return;
            }
            outRect.Bottom = DividerDrawable.IntrinsicHeight;
        }

        public override void OnDraw(Canvas cValue, RecyclerView parent, RecyclerView.State state)
        {
            int dividerRight = parent.Width - parent.PaddingRight;

            // This is one less than the real child count, so the last visible child never gets a
            // divider; with 5 children the loop runs for indexes 0 to 3.
            int childCount = parent.ChildCount - 1;
            for (int i = 0; i < childCount; i++)
            {
                View child = parent.GetChildAt(i);
                if (DoShowDivider(childCount, i, parent, child))
                {
                    DrawDivider(cValue, child, dividerRight);
                }
            }
        }

        private bool DoShowDivider(int childCount, int index, RecyclerView parent, View currentView)
        {
            // childCount here is already one below the real count, so the next child is only
            // inspected for indexes up to childCount - 2.
            if (childCount > (index + 1))
            {
                var nextView = parent.GetChildAt(index + 1);
                if (nextView is MenuHeader)
                    return false;
            }

            if (currentView is MenuHeader)
                return false;

            return true;
        }

        private void DrawDivider(Canvas canvas, View currentView, int dividerRight)
        {
            var childParams = currentView.LayoutParameters as RecyclerView.LayoutParams;
            // The divider starts below the child's bottom margin, inside the space that
            // GetItemOffsets reserved.
            int top = currentView.Bottom + childParams.BottomMargin;
            int bottom = top + DividerDrawable.IntrinsicHeight;

            DividerDrawable.SetBounds(0, top, dividerRight, bottom);
            DividerDrawable.Draw(canvas);
        }
    }
}
