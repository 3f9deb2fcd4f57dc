/*
 * A Scroller whose StartScroll overloads pass straight through while StandardScroll is true, and
 * otherwise replace any requested duration with the viewpager_animation_duration integer resource.
 * CardsViewPager injects this scroller and turns StandardScroll off only around a slow scroll.
 */
using Android.Content;
using Android.Widget;

namespace Gandalf.Droid.Areas.Home.Cards
{
    public class CardsViewPagerScroller : Scroller
    {
        /// <summary>
        /// Duration in milliseconds, read once at construction.
        /// </summary>
        private readonly int ScrollDuration;
        public bool StandardScroll { get; set; }
        public CardsViewPagerScroller(Context context) : base(context)
        {
            StandardScroll = true;
            ScrollDuration = context.Resources.GetInteger(Resource.Integer.viewpager_animation_duration);
        }

        public override void StartScroll(int startX, int startY, int dx, int dy)
        {
            if (StandardScroll)
                base.StartScroll(startX, startY, dx, dy);
            else
                base.StartScroll(startX, startY, dx, dy, ScrollDuration);
        }

        public override void StartScroll(int startX, int startY, int dx, int dy, int duration)
        {
            if (StandardScroll)
                base.StartScroll(startX, startY, dx, dy, duration);
            else
                base.StartScroll(startX, startY, dx, dy, ScrollDuration);
        }
    }
}
