/*
 * A horizontal, data-bound carousel of program cells that moves one item per fling, brings
 * selected or nudged programs into view and reports the start and end of touch gestures to its
 * view model. Initialize sets up a custom layout manager, an adapter and a binding context, then
 * defers binding of items, item click and the nudging-evaluation command until a data context
 * exists, and scrolls to the preselected item. Setting DataContext hands the view's two selection
 * commands to the view model, giving it a way back into ProgramSelected and
 * ScrollToNudgingPosition. _isNudging links a nudge scroll to OnScrollStateChanged, which runs
 * EvaluateNudging once that scroll settles.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Home.Program;
using Gandalf.Home.TopCarousel;
using MvvmCross.Binding;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Binding.ExtensionMethods;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace Gandalf.Droid.Areas.Home.TopCarousel
{
    [Register("TopCarouselLayout")]
    public class TopCarouselLayout : MvxRecyclerView, IMvxBindingContextOwner
    {
        /// <summary>
        /// Used only by DispatchDraw for the bottom divider; its colour is reset from the theme on
        /// every draw.
        /// </summary>
        protected readonly Paint BorderPaint = new Paint();
        /// <summary>
        /// Set just before a nudge smooth scroll and cleared when scrolling goes idle, so
        /// EvaluateNudging runs once per nudge and not after ordinary user scrolls.
        /// </summary>
        private bool _isNudging;
        private bool _isMoving;
        private TopCarouselLayoutManager _layoutManager;

        public TopCarouselLayout(Context context)
            : base(context, null)
        {
            Initialize();
        }

        private void Initialize()
        {
            BorderPaint.SetStyle(Paint.Style.Fill);
            BorderPaint.StrokeWidth = Context.GetPxValue(1);
            BorderPaint.AntiAlias = true;

            _layoutManager = new TopCarouselLayoutManager(Context, LinearLayoutManager.Horizontal, false);
            SetLayoutManager(_layoutManager);
            SetBackgroundColor(SharedThemeManager.DarkTheme.Background2.ToDroidColor());
            ItemTemplateId = Resource.Layout.cell_program;
            // The adapter gets its own binding context, separate from the view's context created
            // on the next line.
            Adapter = new TopCarouselAdapter(new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context), GetLayoutManager());

            BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context);


            // Both commands must exist before DataContext is set, because its setter copies them
            // into the view model.
            SelectionChangedCommand = new MvxCommand<ProgramItemViewModel>(ProgramSelected);
            SelectionMovedCommand = new MvxCommand<ProgramItemViewModel>(ScrollToNudgingPosition);

            // Runs once a data context is present, so FirstTimeScroll sees the bound items.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<TopCarouselLayout, TopCarouselViewModel>();
                set.Bind().For(v => v.ItemsSource).To(vm => vm.Items);
                set.Bind().For(v => v.ItemClick).To(vm => vm.SelectProgramItemCommand);
                set.Bind().For(v => v.EvaluateNudging).To(vm => vm.EvaluateTopNudging);
                set.Apply();

                FirstTimeScroll();
            });
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var eventAction = e.Action;
            if (eventAction == MotionEventActions.Move)
            {
                // Move events arrive many times per gesture. The flag makes sure TouchDown runs
                // only once, on the first Move, and Up or Cancel resets it for the next gesture.
                if (!_isMoving)
                {
                    _isMoving = true;
                    ViewModel.TouchDown.Execute(null);
                }
            }
            else if (eventAction == MotionEventActions.Up || eventAction == MotionEventActions.Cancel)
            {
                ViewModel.TouchUp.Execute(null);
                _isMoving = false;
            }

            // Calling the base keeps normal dragging and item clicks working alongside the touch
            // reporting above.
            return base.OnTouchEvent(e);
        }

        /// <summary>
        /// Replaces the default momentum fling with a one-item step; returning true marks the fling
        /// as handled.
        /// </summary>
        public override bool Fling(int velocityX, int velocityY)
        {
            StepScroll(velocityX);
            return true;
        }

        /// <summary>
        /// Aligns the next or the previous item to the start edge. If that item's view is not laid
        /// out, nothing scrolls.
        /// </summary>
        private void StepScroll(int velocityX)
        {
            if (velocityX > 0)
            {
                var childView = _layoutManager.FindViewByPosition(_layoutManager.FindFirstVisibleItemPosition() + 1);
                if (childView == null)
                    return;

                // Scrolling by the next item's Left puts its left edge at 0: with the first item
                // at Left -50 and 200 wide, the next sits at Left 150 and the list moves 150.
                SmoothScrollBy(childView.Left, 0);
            }
            else
            {
                var childView = _layoutManager.FindViewByPosition(_layoutManager.FindFirstVisibleItemPosition());
                if (childView == null)
                    return;

                // A partly hidden first item (Left -50) scrolls back 50 to show it fully; an
                // already aligned one (Left 0) moves back a full width to reveal the previous
                // item.
                var scrollAmount = childView.Left == 0 ? -childView.Width : childView.Left;
                SmoothScrollBy(scrollAmount, 0);
            }
        }

        /// <summary>
        /// Jumps without animation to the first item flagged Selected.
        /// </summary>
        public void FirstTimeScroll()
        {
            var selectedItem = ViewModel.Items.FirstOrDefault(x => x.Selected);
            if (selectedItem != null)
            {
                var position = 0;
                foreach (var currentItem in ItemsSource)
                {
                    if (currentItem == selectedItem)
                        break;

                    // A selected item missing from ItemsSource leaves position equal to the count,
                    // which SafeTargetPosition clamps to the last item.
                    position++;
                }

                var targetPosition = SafeTargetPosition(position, ItemsSource.Count());

                if (targetPosition < 0) return;
                // Positions 0 to 3 never trigger the jump.
                if (targetPosition <= 3) return;

                ScrollToPosition(targetPosition);
            }
        }

        public void ScrollToNudgingPosition(ProgramItemViewModel item)
        {
            var position = 0;
            var found = false;
            foreach (var currentItem in ItemsSource)
            {
                if (currentItem == item)
                {
                    found = true;
                    break;
                }

                position++;
            }

            // Unlike the other lookups, an unknown item stops here instead of being clamped to the
            // last position.
            if (!found) return;

            var targetPosition = SafeTargetPosition(position, ItemsSource.Count());

            if (targetPosition < 0) return;
            if (IsPositionCompletelyVisible(targetPosition)) return;

            // Must be set before scrolling so the idle state that ends this scroll triggers
            // EvaluateNudging.
            _isNudging = true;
            SmoothScrollToPosition(targetPosition);
        }

        public override void OnScrollStateChanged(int state)
        {
            base.OnScrollStateChanged(state);
            if (state == ScrollStateIdle && _isNudging)
            {
                _isNudging = false;
                EvaluateNudging.Execute();
            }
        }

        /// <summary>
        /// Brings a newly selected program into view, but not auto programs, not items already
        /// fully visible, and not while a scroll is running, so it never interrupts one.
        /// </summary>
        private void ProgramSelected(ProgramItemViewModel model)
        {
            if (ItemsSource == null || model == null) return;
            if (IsAutoProgram(model.ProgramInformation)) return;

            var position = 0;
            foreach (var currentItem in ItemsSource)
            {
                if (currentItem == model)
                    break;

                position++;
            }

            var targetPosition = SafeTargetPosition(position, ItemsSource.Count());

            if (targetPosition < 0) return;
            if (IsPositionCompletelyVisible(targetPosition)) return;
            if (((GetLayoutManager() as TopCarouselLayoutManager).IsSmoothScrolling
                  || ScrollState != ScrollStateIdle)) return;

            SmoothScrollToPosition(targetPosition);
        }

        /// <summary>
        /// When no item is fully visible both bounds are -1, so any valid position counts as not
        /// visible.
        /// </summary>
        private bool IsPositionCompletelyVisible(int newPosition)
        {
            var carouselLayout = GetLayoutManager() as TopCarouselLayoutManager;
            if (newPosition >= carouselLayout.FindFirstCompletelyVisibleItemPosition()
                && newPosition <= carouselLayout.FindLastCompletelyVisibleItemPosition())
                return true;

            return false;
        }

        /// <summary>
        /// Clamps into 0..count-1: count 5 and position 7 give 4. An empty list gives -1, which
        /// every caller treats as nothing to scroll to.
        /// </summary>
        private int SafeTargetPosition(int position, int count)
        {
            if (position < 0) return 0;
            if (position >= count) return count - 1;

            return position;
        }

        /// <summary>
        /// Null program information counts as not automatic.
        /// </summary>
        private bool IsAutoProgram(ProgramInformation pi)
        {
            if (pi == null) return false;
            return pi.Index == (int)ProgramPosition.Auto
                || pi.Index == (int)ProgramPosition.AutoPhone
                || pi.Index == (int)ProgramPosition.AutoTinnitus;
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // The divider is drawn after the children so it lies on top of them, along the bottom
            // edge at MeasuredHeight.
            base.DispatchDraw(canvas);

            BorderPaint.Color = SharedThemeManager.DarkTheme.Divider.ToDroidColor();
            canvas.DrawLine(0, MeasuredHeight, Width, MeasuredHeight, BorderPaint);
        }

        public ICommand SelectionChangedCommand { get; internal set; }

        public MvxCommand<ProgramItemViewModel> SelectionMovedCommand { get; set; }

        public MvxCommand EvaluateNudging { get; set; }

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the view's own bindings.
                BindingContext.ClearAllBindings();
            }

            base.Dispose(disposing);
        }

        [MvxSetToNullAfterBinding]
        public virtual object DataContext
        {
            get => BindingContext.DataContext;
            set
            {
                // The commands are copied only when the new context is a TopCarouselViewModel;
                // with any other type ViewModel is null.
                BindingContext.DataContext = value;

                if (ViewModel != null)
                {
                    ViewModel.MovedChanged = SelectionMovedCommand;
                    ViewModel.SelectionChanged = SelectionChangedCommand;
                }
            }
        }
        protected TopCarouselViewModel ViewModel => DataContext as TopCarouselViewModel;
    }
}
