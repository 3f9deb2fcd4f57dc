/*
 * Hosts a CardsViewPager that is 300dp wide and centred horizontally, and takes over every touch
 * on the container. Each event is shifted by the distance from the initial down point to the
 * container's centre and then passed to the pager. This lets a swipe anywhere move the pager, with
 * relative motion preserved. When a gesture both starts and ends to the left or right of the
 * pager, lifting the finger pages by the number of card widths beyond the pager edge. The bindings
 * for cards, selected index and user selection are deferred until a DataContext arrives.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.TalriVia.ViewPager;
using Gandalf.Home;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform.Core;
using System;

namespace Gandalf.Droid.Areas.Home.Cards
{
    public class CardsContainer : FrameLayout, IMvxBindingContextOwner
    {
		private readonly Point Center = new Point();
        private readonly Point InitialTouch = new Point();

        public CardsContainer(Context context) : base(context)
        {
			Init();
        }

		public CardsContainer(Context context, IAttributeSet attributeSet) : base(context, attributeSet)
		{
			Init();
		}

        private void Init()
        {
            // Child views may draw outside their bounds, so neighbouring cards stay visible beside
            // the narrow pager.
            this.SetClipChildren(false);
            CardsViewPager = this.InitAndAdd<CardsViewPager>();
			CardsViewPager.ItemTemplateId = Resource.Layout.cell_subscription_card;
            var layoutParams = new LayoutParams(Context.GetPxValue(300), LayoutParams.MatchParent)
            {
                Gravity = GravityFlags.CenterHorizontal
            };
            CardsViewPager.LayoutParameters = layoutParams;
            CardsViewPager.OffscreenPageLimit = Resources.GetInteger(Resource.Integer.cardpager_pages);

            SetupBind();
        }

        private void SetupBind()
        {
            BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);
            // The binding set is only built once a DataContext is assigned.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<CardsContainer, CardsViewModel>();
                set.Bind(CardsViewPager).For(v => v.ItemsSource).To(vm => vm.Cards);
                set.Bind(CardsViewPager).For(v => v.SelectedCard).To(vm => vm.SelectedIndex);
                set.Bind(CardsViewPager).For(v => v.UserSelectedCard).To(vm => vm.OnCardSelectedFreeFlow);
                set.Apply();
            });
        }

		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			// Center is the point that every touch is translated toward. It stays (0,0) until the
			// first size change.
			Center.X = w / 2;
			Center.Y = h / 2;
		}

        public CardsViewPager CardsViewPager { get; private set; }

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    InitialTouch.X = (int)e.GetX();
                    InitialTouch.Y = (int)e.GetY();
                    // The down point lands exactly on the centre, and later events keep their
                    // offset from it.
                    e.OffsetLocation(Center.X - InitialTouch.X, Center.Y - InitialTouch.Y);
                    break;
                case MotionEventActions.Up:
                    // This runs on the untranslated coordinates, and may turn the event into a
                    // Cancel before the pager sees it.
                    SideTapToChangeProgram(e);
                    e.OffsetLocation(Center.X - InitialTouch.X, Center.Y - InitialTouch.Y);
                    break;
                default:
                    e.OffsetLocation(Center.X - InitialTouch.X, Center.Y - InitialTouch.Y);
                    break;
            }

            CardsViewPager.OnTouchEvent(e);

            // Returning true consumes the whole gesture, so the container keeps receiving its
            // moves and up.
            return true;
        }

        private void SideTapToChangeProgram(MotionEvent e)
        {
            // Lifts above or below the pager's vertical span never change the page.
            if (e.GetY() < CardsViewPager.Top || e.GetY() > CardsViewPager.Bottom)
                return;
            var direction = IsInNonTappableRegion(InitialTouch.X, e.GetX());

            if (direction != 0)
            {
                // Cancel stops the pager from also treating this lift as a tap or fling.
                e.Action = MotionEventActions.Cancel;
                var nextPage = CardsViewPager.CurrentItem + direction;
                if (nextPage != CardsViewPager.CurrentItem)
				    CardsViewPager.SlowScrollToCurrentItem(nextPage);
            }
        }

        /// <summary>
        /// Returns a signed page count, or 0 when either point is within the pager's span or the
        /// gesture crosses a bound. For example, with width 1080 and a 900px pager, leftBound is
        /// 90. A down at 50 and an up at 40 give ceil(50/900) = 1, so the result is -1.
        /// </summary>
        private int IsInNonTappableRegion(float oldX, float newX)
        {
            var itemWidth = CardsViewPager.Width;
            var screenWidth = Width;

            var leftBound = (screenWidth - itemWidth) / 2;
            if (oldX < leftBound && newX < leftBound)
                return -(int)Math.Ceiling((leftBound - newX) / itemWidth);

            var rightBound = (screenWidth + itemWidth) / 2;
            if (oldX > rightBound && newX > rightBound)
                return (int)Math.Ceiling((newX - rightBound) / itemWidth);

            return 0;
        }

		public IMvxBindingContext BindingContext { get; set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				//Clean up all bindings
				BindingContext.ClearAllBindings();
			}
			base.Dispose(disposing);
		}

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        protected CardsViewModel ViewModel
        {
            // The `as` cast yields null for any other DataContext type.
            get { return DataContext as CardsViewModel; }
        }
    }
}
