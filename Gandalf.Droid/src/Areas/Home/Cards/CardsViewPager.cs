/*
 * Shows the home screen cards in a bindable ViewPager. It swaps the pager's internal scroller for
 * CardsViewPagerScroller through JNI so animated scrolls can be slowed, and it applies
 * CardsTransformer to every non-decor child on each scroll. Touch handling records the down time
 * and raw X. A gesture that stays within touch slop and the tap timeout goes to the adapter's
 * selected card view as a tap; larger moves are handled by the pager and reach the card as a
 * cancel. Scroll-state events keep _isDragging and _needsRedraw current, and these decide when
 * UserSelectedCard runs and when layout is requested.
 */
using System;
using System.Windows.Input;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Gandalf.Droid.Shared.TalriVia.ViewPager;

namespace Gandalf.Droid.Areas.Home.Cards
{
    public class CardsViewPager : BindableViewPager
    {
        /// <summary>
        /// Set by programmatic scrolls and by any scroll state other than idle; while it is true,
        /// every scroll callback requests a layout pass.
        /// </summary>
        bool _needsRedraw;
        /// <summary>
        /// True from the start of a user drag, or a SlowScrollToCurrentItem call, until the pager
        /// goes idle. While it is set, the selected card is not pinned to position 0 and page
        /// selection runs UserSelectedCard.
        /// </summary>
        bool _isDragging;
        CardsTransformer _transformer;
        CardsViewPagerScroller _viewPagerScroller;

        /// <summary>
        /// UTC times of the down event and of the latest move or up; their difference is compared
        /// against the tap timeout.
        /// </summary>
        DateTime pressStartTime;
        DateTime pressEndTime;
        public ICommand StartDragging { get; set; }
        public ICommand UserSelectedCard { get; set; }
        /// <summary>
        /// Changes only through the SelectedCard setter, so it keeps the last requested index even
        /// after the user swipes elsewhere.
        /// </summary>
        public int RequestedCardIndex { get; private set; }

        /// <summary>
        /// Raw screen X of the last down event, the reference point for the no-movement and
        /// touch-slop checks.
        /// </summary>
        float _initialTouchDownPosition;

        public CardsViewPager(Context context) : this(context, null) { }
        /// <summary>
        /// Creates its own CardsAdapter; the context must implement IMvxLayoutInflaterHolder, or
        /// the cast throws.
        /// </summary>
        public CardsViewPager(Context context, IAttributeSet attrs) : this(context, attrs,
            new CardsAdapter(context, new MvxAndroidBindingContext(context, (IMvxLayoutInflaterHolder)context))) { }

        public CardsViewPager(Context context, IAttributeSet attrs, CardsAdapter adapter) : base(context, attrs, adapter)
        {
            Init();
        }

        void Init()
        {
            // Read as a plain integer resource and used directly as the pager's pixel margin, with
            // no density scaling.
            PageMargin = Resources.GetInteger(Resource.Integer.card_page_margin);
            _transformer = new CardsTransformer(Context);
            PageScrollStateChanged += OnPageScrollStateChanged;
            PageScrolled += OnPageScrolled;
            PageSelected += OnPageSelected;

            // Inject own scroller into ViewPager
            var scrollerId = Android.Runtime.JNIEnv.GetFieldID(Android.Runtime.JNIEnv.FindClass("android/support/v4/view/ViewPager"), "mScroller", "Landroid/widget/Scroller;");
            // Writing over the pager's private mScroller field sends every animated scroll through
            // this scroller; this depends on the support library keeping that field name and type.
            var viewPagerScroller = new CardsViewPagerScroller(Context);
            Android.Runtime.JNIEnv.SetField(Handle, scrollerId, viewPagerScroller.Handle);
            // Kept so SlowScrollToCurrentItem can switch StandardScroll off and back on.
            _viewPagerScroller = viewPagerScroller;
        }

        void ScrollToCard(int newSelectedCard)
        {
            // Makes the scroll callbacks that follow the jump request layout, so the page
            // transforms are applied again.
            _needsRedraw = true;


            SetCurrentItem(newSelectedCard, false);
        }

        public int SelectedCard
        {
            get => CurrentItem;
            set
            {
                RequestedCardIndex = value;
                ScrollToCard(value);
            }
        }

        /// <summary>
        /// Animates to currentItem using the resource-defined duration. StandardScroll is off only
        /// while SetCurrentItem starts the scroll. Setting _isDragging lets OnPageSelected run
        /// UserSelectedCard for this programmatic move and stops IsSelectedCard pinning a card
        /// until the pager goes idle.
        /// </summary>
        public void SlowScrollToCurrentItem(int currentItem)
        {
            _isDragging = true;
            _needsRedraw = true;
            _viewPagerScroller.StandardScroll = false;
            SetCurrentItem(currentItem, true);
            ViewCompat.PostInvalidateOnAnimation(this);
            _viewPagerScroller.StandardScroll = true;
        }

        /// <summary>
        /// Pointer id of the down that started the current gesture; moves and ups from any other
        /// pointer are not handled as this gesture.
        /// </summary>
        int touchindex = -1;

        /// <summary>
        /// Down is always intercepted, so OnTouchEvent sees the whole gesture; up and cancel return
        /// false without reaching the base. A move is intercepted only after the finger has left
        /// its down X and the tap timeout has passed. The base pager still receives every down and
        /// move, so its drag tracking stays in step.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (ev.ActionMasked == MotionEventActions.Cancel || ev.ActionMasked == MotionEventActions.Up)
                return false; //This intersepts taps!

            switch (ev.ActionMasked)
            {
                case MotionEventActions.Down:
                    {
                        base.OnInterceptTouchEvent(ev);
                        return true;
                    }
                case MotionEventActions.Move:
                    {
                        // Only the end time is refreshed here; pressStartTime is set in
                        // OnTouchEvent on the down.
                        pressEndTime = DateTime.UtcNow;

                        if (Math.Abs(_initialTouchDownPosition - ev.RawX) < float.Epsilon) // No movement
                        {
                            base.OnInterceptTouchEvent(ev);
                            return false;
                        }
                        if ((pressEndTime - pressStartTime).TotalMilliseconds < ViewConfiguration.TapTimeout) // Tap timeout not reached
                        {
                            base.OnInterceptTouchEvent(ev);
                            return false;
                        }

                        base.OnInterceptTouchEvent(ev);
                        return true;
                    }
            }
            return false;
        }


        /// <summary>
        /// On down it stores the pointer id, time and raw X and hands the event to the selected
        /// card. On a move or up from the tracked pointer, the base pager handles the event first.
        /// A short press within slop is then passed to the card as a tap, and anything past slop
        /// reaches the card as a cancel.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {

            var action = e.ActionMasked;
                // Move events report ActionIndex 0, so for them this is the first pointer's id.
                int index = e.GetPointerId(e.ActionIndex);

            switch (action)
            {
                case MotionEventActions.Down:
                    {
                        touchindex = index;
                        pressStartTime = DateTime.UtcNow;
                        _initialTouchDownPosition = e.RawX;
                        // The card receives the down here because interception stops it from
                        // reaching children directly.
                        DispatchTouchEventToSelectedCard(e);
                        return true;
                    }
                case MotionEventActions.Move:
                    {

                        if (touchindex == index)
                        {
                            var defaultReturnValue = base.OnTouchEvent(e);
                            pressEndTime = DateTime.UtcNow;

                            // For a press within slop and under the tap timeout, the card's own
                            // result is returned instead of the pager's.
                            if (DidRegisterClick(e))
                                return DispatchTouchEventToSelectedCard(e);

                            // Past slop the card sees a cancel, so it can drop any pressed state
                            // while the pager drags.
                            if (Math.Abs(_initialTouchDownPosition - e.RawX) >= ViewConfiguration.Get(Context).ScaledTouchSlop)
                                e.Action = MotionEventActions.Cancel;

                            DispatchTouchEventToSelectedCard(e);


                            return defaultReturnValue;
                        }
                        else if( e.PointerCount == 1)
                        {
                            // With a single pointer that is not the tracked one, the event is
                            // rewritten as an up and then passed to the base pager below.
                            e.Action = MotionEventActions.Up;
                        }
                        break;
                    }
                case MotionEventActions.Up:
                    {
                        if (touchindex == index)
                        {
                            var defaultReturnValue = base.OnTouchEvent(e);
                            pressEndTime = DateTime.UtcNow;

                            // A quick release within slop reaches the card unchanged as an up,
                            // which completes the tap on the card.
                            if (DidRegisterClick(e))
                                return DispatchTouchEventToSelectedCard(e);

                            if (Math.Abs(_initialTouchDownPosition - e.RawX) >= ViewConfiguration.Get(Context).ScaledTouchSlop)
                                e.Action = MotionEventActions.Cancel;

                            DispatchTouchEventToSelectedCard(e);


                            return defaultReturnValue;
                        }
                        else if (e.PointerCount == 1)
                        {
                            e.Action = MotionEventActions.Up;
                        }
                        break;
                    }
            }

            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// A tap means raw X is within ScaledTouchSlop of the down X and less than the tap timeout
        /// has passed between down and the latest move or up. For example, with an 8 px slop and a
        /// 100 ms timeout, a 5 px drift released after 60 ms counts as a tap.
        /// </summary>
        bool DidRegisterClick(MotionEvent e)
        {
            if (Math.Abs(_initialTouchDownPosition - e.RawX) < ViewConfiguration.Get(Context).ScaledTouchSlop)
                return (pressEndTime - pressStartTime).TotalMilliseconds < ViewConfiguration.TapTimeout;

            return false;
        }

        /// <summary>
        /// Returns false when there is no adapter or no selected card view, so callers treat the
        /// event as unhandled.
        /// </summary>
        bool DispatchTouchEventToSelectedCard(MotionEvent e)
        {
            if (Adapter == null || Adapter.SelectedView == null)
                return false;

            return Adapter.SelectedView.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Each child's position is (child.Left - ScrollX) / client width; with a 1000 px client
        /// width, Left 1000 and ScrollX 500, that gives 0.5. Outside a drag the selected card is
        /// forced to 0. Any other child that lands at 0 is given -2, so only the selected card is
        /// transformed as the centred page.
        /// </summary>
        protected override void OnPageScrolled(int position, float offset, int offsetPixels)
        {
            base.OnPageScrolled(position, offset, offsetPixels);

            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                // Decor children of the pager are left untransformed.
                if (((LayoutParams)child.LayoutParameters).IsDecor)
                    continue;

                var transformPos = (float)(child.Left - ScrollX) / GetClientWidth();


                if (IsSelectedCard(child))
                    transformPos = 0;
                else if (Math.Abs(transformPos) < float.Epsilon && !_isDragging)
                    transformPos = -2;

                _transformer.TransformPage(child, transformPos);
            }
        }

        /// <summary>
        /// Compares by reference against the adapter's selected view, and always returns false
        /// while dragging so no card is pinned during a drag.
        /// </summary>
        bool IsSelectedCard(View cardView)
        {
            if (_isDragging)
                return false;

            var view = cardView;
            if (view == null)
                return false;

            if (view != Adapter.SelectedView)
                return false;

            return true;
        }

        /// <summary>
        /// Width left for pages after horizontal padding; it is the divisor for the transform
        /// positions.
        /// </summary>
        int GetClientWidth()
        {
            return MeasuredWidth - PaddingLeft - PaddingRight;
        }

        /// <summary>
        /// Only a selection made while _isDragging is set (a user drag or SlowScrollToCurrentItem)
        /// passes the new position to UserSelectedCard; jumps made through SelectedCard do not.
        /// </summary>
        void OnPageSelected(object sender, PageSelectedEventArgs e)
        {
            if (_isDragging)
                ExecuteCommandOnItem(UserSelectedCard, e.Position);
        }

        /// <summary>
        /// Requests layout on every scroll callback while _needsRedraw is set, so pages are laid
        /// out again during programmatic jumps and active scrolls.
        /// </summary>
        void OnPageScrolled(object sender, PageScrolledEventArgs e)
        {
            if (_needsRedraw)
                RequestLayout();
        }

        /// <summary>
        /// Dragging sets _isDragging and runs StartDragging; both idle branches clear it.
        /// _needsRedraw stays true while dragging or settling and is cleared on idle.
        /// </summary>
        void OnPageScrollStateChanged(object sender, PageScrollStateChangedEventArgs e)
        {
            if (e.State == ViewPager.ScrollStateDragging)
            {
                _isDragging = true;
                StartDragging?.Execute(null);
            }
            else if (e.State == ViewPager.ScrollStateIdle && _isDragging)
                _isDragging = false;
            else if (e.State == ViewPager.ScrollStateIdle)
                _isDragging = false;

            _needsRedraw = e.State != ViewPager.ScrollStateIdle;
        }
    }
}
