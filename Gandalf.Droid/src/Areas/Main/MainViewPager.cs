/*
 * ViewPager whose pages never respond to swipes. It changes pages only when a BottomMenuLayout tab
 * is clicked, and it jumps straight to the page without scrolling.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Support.V4.View;
using Gandalf.Droid.Areas.Main.BottomMenu;

namespace Gandalf.Droid.Areas.Main
{
    public class MainViewPager : ViewPager
    {
        public MainViewPager(Context context) : base(context)
        {
        }

        public MainViewPager(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // Keeps up to four pages alive on each side of the current one. Only this constructor,
            // used for XML inflation, sets it.
            OffscreenPageLimit = 4;
        }

        /// <summary>
        /// Returning false means the pager neither consumes touches nor intercepts them, so swipes
        /// never change pages.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        public void SetupTabBarListener(BottomMenuLayout bottomMenuLayout)
        {
            bottomMenuLayout.TabItemClickedEvent += OnTabItemClicked;
        }

        private void OnTabItemClicked(object sender, TabItemClicEventArgs e)
        {
            // Passing false turns off the smooth scroll, so the new page appears at once.
            SetCurrentItem(e.ItemIndex, false);
        }
    }
}
