/*
 * Lays out and drives the home screen: a top carousel, a program overview pulled down by a drag
 * handle, a card pager, volume and streamer slider pairs, a fine-tune button, a disabled-state
 * overlay and a notification banner. OnMeasure and OnLayout share one stacking rule. Fixed-height
 * pieces are placed at the top and above the bottom menu, the cards get the height left over, and
 * when that falls to a threshold both switch to a tighter arrangement. Drag-handle touches move
 * the overview, carousel and bottom menu, and the final state is written to the view model. Nudge
 * messages from bindings are matched to on-screen views and shown as dialogs or reported back
 * through view model commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content.Res;
using Android.Transitions;
using Android.Views;
using Android.Views.Animations;
using Gandalf.Droid.Areas.Home.Cards;
using Gandalf.Droid.Areas.Home.Notification;
using Gandalf.Droid.Areas.Home.ProgramOverview;
using Gandalf.Droid.Areas.Home.Sliders;
using Gandalf.Droid.Areas.Home.TopCarousel;
using Gandalf.Droid.Areas.Main;
using Gandalf.Droid.Areas.Main.BottomMenu;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Platform.Notifications;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Nudging;
using Gandalf.ROS;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Nudging;
using Java.Interop;
using MvvmCross.Binding.BindingContext;
using Plugin.CurrentActivity;
using Math = System.Math;

namespace Gandalf.Droid.Areas.Home
{
    public class HomeLayout : ViewGroupBase<HomeLayout, HomeViewModel>
    {
        /// <summary>
        /// Child views are created in Initialize and bound to sub-models of HomeViewModel in
        /// OnPrepareControl; the bottom menu is passed in from outside and is only measured,
        /// positioned relative to and translated, never added here.
        /// </summary>
        TopCarouselLayout _topCarouselLayout;
        CardsContainer _cardsContainer;
        HomeDisableStateView _homeDisableStateView;
        ProgramOverviewLayout _programOverviewLayout;
        ImageControl _dragButton;
        ButtonControl _fineTuneButton;

        StreamerSliderPairView _streamers;
        VolumeSliderPairView _volumes;
        
        BottomMenuLayout _bottomMenuLayout;
        
        NotificationView _notificationView;
        
        /// <summary>
        /// Local copy of the overview state; it is kept in step with
        /// ViewModel.ProgramOverviewVisible so the bound setter below can ignore values it already
        /// holds.
        /// </summary>
        private bool _programOverviewVisible;
        /// <summary>
        /// Raw screen Y of the last Down on the drag handle; Move uses it as the drag origin and Up
        /// compares against it to detect a tap.
        /// </summary>
        private float _initialTouchDownPosition;
        /// <summary>
        /// Set on Down and on Up so OnProgramOverviewReleased can treat a short press as a tap.
        /// </summary>
        private DateTime pressStartTime;
        private DateTime pressEndTime;

        /// <summary>
        /// All three are pixel values produced by Context.GetPxValue in Initialize, so they already
        /// reflect screen density.
        /// </summary>
        int _fineTuneButtonHeight;
        int _sliderMargin;
        /// <summary>
        /// Minimum height the cards area may have; at or below it OnMeasure and OnLayout fall back
        /// to the compact arrangement.
        /// </summary>
        int _cardHeightTreshold;

        /// <summary>
        /// Pending nudge; DisplayNudgingMessage clears it, while the carousel-move path in
        /// OnNudgeMessageReceived leaves it set so a later NudgeEval can retry it.
        /// </summary>
        NudgeInformation _nudgeMessage;
        private bool _nudgeEval;
        private bool _isDisabled;

        /// <summary>
        /// The bottom menu's measured height and Top are read during measure and layout, so the
        /// values used are whatever that menu last measured and was laid out with.
        /// </summary>
        public HomeLayout(Context context, BottomMenuLayout bottomMenuLayout) : base(context)
        {
            _bottomMenuLayout = bottomMenuLayout;
            Initialize();
        }

        /// <summary>
        /// Adds children in z-order: views added later draw above earlier ones, so the overview,
        /// drag handle, disabled overlay and notification cover the cards and sliders.
        /// </summary>
        void Initialize()
        {
            _cardsContainer = this.InitAndAdd<CardsContainer>();
            _fineTuneButton = this.InitAndAdd<ButtonControl>(Resource.Id.HomeFineTuneButton);
            _volumes = this.InitAndAdd<VolumeSliderPairView>();
            _streamers = this.InitAndAdd<StreamerSliderPairView>();
            
            // Both slider pairs share one handler so either split animates the whole layout;
            // Dispose removes these subscriptions.
            _volumes.SplitPressed += OnSliderSplitPressed;
            _streamers.SplitPressed += OnSliderSplitPressed;

            _programOverviewLayout = this.InitAndAdd<ProgramOverviewLayout>();
            // The overview starts Gone and only becomes visible once the handle is dragged or
            // tapped.
            _programOverviewLayout.Visibility = ViewStates.Gone;
            _dragButton = this.InitAndAdd<ImageControl>(Resource.Id.HomeDragButton);
            _homeDisableStateView = this.InitAndAdd<HomeDisableStateView>();
            _notificationView = this.InitAndAdd<NotificationView>();
            _notificationView.Visibility = ViewStates.Gone;
            var normalState = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.handle_w, null);
            var selectedState = ResourcesCompat.GetDrawable(Resources, Resource.Drawable.handle_w_active, null);
            // The handle shows the active image while Selected is true, which OnDragButtonTouched
            // sets on Down and clears on Up.
            _dragButton.SetImageDrawable(StateListDrawableFactory.CreateSelectedList(normalState, selectedState));
            _dragButton.Touch += OnDragButtonTouched;

            _topCarouselLayout = this.InitAndAdd<TopCarouselLayout>(Resource.Id.HomeTopCarouselLayout);

            _fineTuneButtonHeight = Context.GetPxValue(35);
            _sliderMargin = Context.GetPxValue(12);
            _cardHeightTreshold = Context.GetPxValue(90);

            // These tags let GetNudgedViews locate the handle and fine-tune button by nudge item
            // through FindViewWithTag.
            _dragButton.Tag = NudgeItem.DragOptionHandle.ToNudgeItemTag();
            _fineTuneButton.Tag = NudgeItem.FineTuneOverlay.ToNudgeItemTag();
        }
        
        /// <summary>
        /// Child views are bound to their own sub-models, and properties of this layout are bound
        /// so that view model changes run the setters below, which start animations and nudge
        /// handling.
        /// </summary>
        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<HomeLayout, HomeViewModel> set)
        {
            set.Bind(_topCarouselLayout).To(vm => vm.TopCaruselle);
            set.Bind(_cardsContainer).To(vm => vm.CardModel);
            set.Bind(_homeDisableStateView).To(vm => vm.DisableStateModel);
            set.Bind(_programOverviewLayout).To(vm => vm.ProgramOverview);
            set.Bind(_fineTuneButton).To(vm => vm.FineTuneButton);
            set.Bind(_volumes).To(vm => vm.VolumeSliderPair);
            set.Bind(_streamers).To(vm => vm.DeviceSliderPair);

            set.Bind().For(t => t.IsStreamerVisible).To(vm => vm.DeviceVisible);
            set.Bind().For(t => t.ProgramOverviewVisible).To(vm => vm.ProgramOverviewVisible);

            // NewMoveStart and NudgeEval come from the carousel model; OnNudgeMessageReceived
            // executes the command when a carousel nudge target is off screen, and NudgeEval
            // turning true re-runs it.
            set.Bind(this).For(t => t.NewMoveStart).To(vm => vm.TopCaruselle.SelectionMoveCommand);
            set.Bind(this).For(t => t.NudgeEval).To(vm => vm.TopCaruselle.EvalNudging);
            set.Bind().For(t => t.NudgeMessage).To(vm => vm.NudgeMessage);
            set.Bind().For(t => t.ShowHomeNotification).To(vm => vm.HomeNotification.ShowNotification);

            set.Bind(_notificationView).To(vm => vm.HomeNotification);
        }

        /// <summary>
        /// Every fixed-height child is measured before the cards because the cards get exactly the
        /// height left over after subtracting them.
        /// </summary>
        protected override void OnMeasure(MeasureSpecContainer measureSpecContainer)
        {
            base.OnMeasure(measureSpecContainer);

            _topCarouselLayout?.MeasureWithSpec(measureSpecContainer.Width, MeasureSpecMode.Exactly, Context.GetPxValue(70), MeasureSpecMode.Exactly);
            _dragButton.MeasureWithSpec(measureSpecContainer, MeasureSpecMode.Unspecified, MeasureSpecMode.Unspecified);
            _fineTuneButton?.MeasureWithSpec(measureSpecContainer.Width, MeasureSpecMode.Unspecified, _fineTuneButtonHeight, MeasureSpecMode.Exactly);

            // The overview is measured at full container size; OnLayout then hangs it above the
            // top so translation can slide it down.
            _programOverviewLayout?.MeasureWithSpec(measureSpecContainer, MeasureSpecMode.Exactly, MeasureSpecMode.Exactly);

            var sliderMargin = _sliderMargin;
            // A Gone streamer pair is measured at height 0 so its MeasuredHeight adds nothing to
            // the subtraction below; when visible, the slider margin is doubled to cover the gap
            // above and below it.
            if (_streamers.Visibility == ViewStates.Gone)
            {
                _streamers?.MeasureWithSpec(measureSpecContainer.Width, MeasureSpecMode.Exactly, 0, MeasureSpecMode.Exactly);
            }
            else
            {
                _streamers?.MeasureWithSpec(measureSpecContainer, MeasureSpecMode.Exactly, MeasureSpecMode.Unspecified);
                sliderMargin += sliderMargin;
            }

            _volumes?.MeasureWithSpec(measureSpecContainer, MeasureSpecMode.Exactly, MeasureSpecMode.Unspecified);

            // Worked example in pixels: container 1600, carousel 140, offsets 100, 40 and 50,
            // streamers gone (0), volumes 200, fine-tune 70, bottom menu 150 and margin 24 give
            // 1600 − 774 = 826 for the cards.
            var cardsHeight = measureSpecContainer.Height - (_topCarouselLayout.MeasuredHeight + Context.GetPxValue(50) + _streamers.MeasuredHeight + _volumes.MeasuredHeight + _fineTuneButton.MeasuredHeight + _bottomMenuLayout.MeasuredHeight + Context.GetPxValue(20) + Context.GetPxValue(25) + sliderMargin);
            // When the normal spacing leaves too little room, the cards are measured again for the
            // compact layout, which keeps a 15-unit gap under the carousel and drops the other
            // offsets and margins, matching the fallback in OnLayout.
            if (cardsHeight <= _cardHeightTreshold)
            {
                cardsHeight = measureSpecContainer.Height - (_topCarouselLayout.MeasuredHeight + Context.GetPxValue(15) + _streamers.MeasuredHeight + _volumes.MeasuredHeight + _fineTuneButton.MeasuredHeight + _bottomMenuLayout.MeasuredHeight);   
            }

            _cardsContainer.MeasureWithSpec(MeasuredWidth, MeasureSpecMode.Exactly, cardsHeight, MeasureSpecMode.Exactly);

            _homeDisableStateView.MeasureWithSpec(measureSpecContainer.Width, MeasureSpecMode.Exactly, measureSpecContainer.Height, MeasureSpecMode.Exactly);
            // The notification banner gets 80% of the width and is free to take whatever height
            // its content needs.
            _notificationView.MeasureWithSpec((int)(MeasuredWidth * 0.8), MeasureSpecMode.Exactly, measureSpecContainer.Height, MeasureSpecMode.Unspecified);
        }

        /// <summary>
        /// Positions are computed top-down for the carousel and handle and bottom-up from the
        /// bottom menu for the sliders; the cards fill the space between.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            _topCarouselLayout?.Layout(0, 0, MeasuredWidth, Context.GetPxValue(70));
            _dragButton.LayoutCenterHorizontal(_topCarouselLayout.Bottom, MeasuredWidth);
            // The overview's bottom edge sits at the handle's top and its top is pushed above the
            // layout, so only a translation makes it visible; Show and Hide animate that
            // translation.
            _programOverviewLayout?.Layout(0, -_programOverviewLayout.MeasuredHeight + _topCarouselLayout.MeasuredHeight, MeasuredWidth, _dragButton.Top);
            // The fine-tune button sits 20 units above the bottom menu, assuming the menu occupies
            // the bottom of this layout's height.
            _fineTuneButton.LayoutCenterHorizontal(MeasuredHeight - _fineTuneButton.MeasuredHeight - _bottomMenuLayout.MeasuredHeight - Context.GetPxValue(20), MeasuredWidth);

            _volumes.Layout(0, _fineTuneButton.Top - Context.GetPxValue(25) - _volumes.MeasuredHeight, MeasuredWidth, _fineTuneButton.Top - Context.GetPxValue(25));
            _streamers?.Layout(0, _volumes.Top - _streamers.MeasuredHeight - _sliderMargin, MeasuredWidth, _volumes.Top - _sliderMargin);

            // Cards start 50 units below the handle and end one slider margin above the topmost
            // visible slider pair.
            var cardTop = _dragButton.Top + Context.GetPxValue(50);
            var cardBottom = _streamers.Visibility == ViewStates.Gone ? _volumes.Top : _streamers.Top;
            cardBottom = cardBottom - _sliderMargin;


            // Compact fallback, mirroring OnMeasure: the sliders and fine-tune button are stacked
            // with no gaps directly on the bottom menu's Top and the cards start 15 units below
            // the carousel.
            if ((cardBottom - cardTop) <= _cardHeightTreshold)
            {
                cardTop = _topCarouselLayout.Bottom + Context.GetPxValue(15);
                var nfineTuneButtonTop = (_bottomMenuLayout.Top - _fineTuneButton.MeasuredHeight);
                _fineTuneButton.LayoutCenterHorizontal(nfineTuneButtonTop, MeasuredWidth);
                _volumes.Layout(0, _fineTuneButton.Top - _volumes.MeasuredHeight, MeasuredWidth, (_fineTuneButton.Top));
                _streamers?.Layout(0, _volumes.Top - _streamers.MeasuredHeight, MeasuredWidth, _volumes.Top);
                cardBottom = _streamers.Visibility == ViewStates.Gone ? _volumes.Top : _streamers.Top;
            }

            // Cards are laid out using cardBottom as the bottom edge, so the cardBottom computed
            // above acts as a screen position here.
            _cardsContainer?.Layout(0, cardTop, MeasuredWidth, cardBottom);
            // The disabled-state overlay spans the full width so it can cover the rest of the
            // screen.
            _homeDisableStateView?.Layout(0, Top, MeasuredWidth,  Bottom);

            // The banner is positioned only while shown, horizontally centred and starting halfway
            // down the drag handle.
            if (_notificationView.Visibility != ViewStates.Gone)
            {
                var nViewTop = _dragButton.Top + (_dragButton.MeasuredHeight / 2);
                _notificationView.LayoutCenterHorizontal(nViewTop, MeasuredWidth);
            }
        }

        /// <summary>
        /// Combines a fade with HomeChangeBoundsTransition and starts it delayed, so the next
        /// layout pass animates children that appear, vanish or move. The carousel and overview are
        /// excluded at every level because their position is driven by the drag translations
        /// instead.
        /// </summary>
        void OnSliderSplitPressed(object sender, EventArgs e)
        {
            TransitionSet transition1 = new TransitionSet();
            Fade fadeTransition = new Fade();
            fadeTransition.ExcludeChildren(_topCarouselLayout, true).ExcludeChildren(_programOverviewLayout, true);
            transition1.AddTransition(fadeTransition);
            HomeChangeBoundsTransition changeBoundsTransition = new HomeChangeBoundsTransition();
            changeBoundsTransition.ExcludeChildren(_topCarouselLayout, true).ExcludeChildren(_programOverviewLayout, true);
            transition1.AddTransition(changeBoundsTransition);
            Transition transition = transition1.ExcludeChildren(_topCarouselLayout, true).ExcludeChildren(_programOverviewLayout, true);
            TransitionManager.BeginDelayedTransition(this, transition);
        }

        /// <summary>
        /// Runs at the end of the hide animation started by ShowHomeNotification, so the banner
        /// leaves layout only after it has finished animating out.
        /// </summary>
        void HideNotificationView(object sender, EventArgs e)
        {
            _notificationView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Down records the start time and raw Y and selects the handle, Move drags the overview,
        /// Up clears the selection and decides the final state; other actions are ignored.
        /// </summary>
        void OnDragButtonTouched(object sender, View.TouchEventArgs e)
        {
            MotionEvent motionEvent = e.Event;
            switch (motionEvent.ActionMasked)
            {
                case MotionEventActions.Up:
                    _dragButton.Selected = false;
                    OnProgramOverviewReleased(motionEvent);
                    return;
                case MotionEventActions.Down:
                    _dragButton.Selected = true;
                    pressStartTime = DateTime.UtcNow;
                    _initialTouchDownPosition = motionEvent.RawY;
                    return;
                case MotionEventActions.Move:
                    OnProgramOverviewMoving(motionEvent);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Follows the finger with zero-duration animations. Worked example in pixels: carousel
        /// 140, handle 60, layout 1540 and a 200 drag give overview translation 200 + 140 − 30 =
        /// 310 and pct 310 / 1400 ≈ 0.22, so the carousel rises about (140 + 70) × 0.22 ≈ 46 and
        /// the bottom menu drops by 22% of its height plus 10 units.
        /// </summary>
        void OnProgramOverviewMoving(MotionEvent e)
        {
            _programOverviewLayout.Visibility = ViewStates.Visible;
            _programOverviewVisible = true;
            ViewModel.ProgramOverviewVisible = _programOverviewVisible;

            // Clamped at 0 so dragging above the start point never moves the handle or overview
            // upward.
            var translationY = Math.Max(0, e.RawY - _initialTouchDownPosition);
            _dragButton.Animate().TranslationY(translationY).SetDuration(0).Start();
            _programOverviewLayout.Animate().TranslationY(translationY).SetDuration(0).Start();

            var overviewTranslation = Math.Max(0, translationY + _topCarouselLayout.MeasuredHeight - (_dragButton.MeasuredHeight / 2));
            var pct = Math.Max(0, overviewTranslation / (MeasuredHeight - _topCarouselLayout.MeasuredHeight));
            var bottomText = (_topCarouselLayout.MeasuredHeight + _topCarouselLayout.MeasuredHeight / 2) * pct;
            _bottomMenuLayout?.Animate().TranslationY((_bottomMenuLayout.MeasuredHeight + Context.GetPxValue(10)) * pct).SetDuration(0).Start();
            _topCarouselLayout.Animate().TranslationY(-bottomText).SetDuration(0).Start();
        }

        /// <summary>
        /// A press with no vertical movement, or one shorter than the platform tap timeout, counts
        /// as a tap and always opens the overview; otherwise the release position decides.
        /// </summary>
        void OnProgramOverviewReleased(MotionEvent e)
        {
            pressEndTime = DateTime.UtcNow;

            //Determine if it is a click
            if ((Math.Abs(_initialTouchDownPosition - e.RawY) < float.Epsilon) || ((pressEndTime - pressStartTime).TotalMilliseconds < ViewConfiguration.TapTimeout)) 
            {              
                ShowProgramOverview();
                return;
            }

            // Releasing in the lower half keeps the overview open. With a measured height of 1600
            // the split is at 800, so a release at 700 hides it and one at 900 shows it.
            _programOverviewVisible = !(e.RawY < MeasuredHeight / 2);
            ViewModel.ProgramOverviewVisible = _programOverviewVisible;
            if (_programOverviewVisible)
            {
                ShowProgramOverview();
            }
            else
            {
                HideProgramOverview();
            }
        }

        /// <summary>
        /// Slides the carousel fully up, moves the overview and handle down by the layout height
        /// minus the carousel, and pushes the bottom menu out of view, all over 400 ms.
        /// </summary>
        void ShowProgramOverview()
        {
            _programOverviewLayout.Visibility = ViewStates.Visible;
            _programOverviewVisible = true;
            ViewModel.ProgramOverviewVisible = _programOverviewVisible;
            _topCarouselLayout.Animate().SetInterpolator(new DecelerateInterpolator()).TranslationY(-_topCarouselLayout.MeasuredHeight).SetDuration(400).Start();
            _programOverviewLayout.Animate().SetInterpolator(new DecelerateInterpolator()).TranslationY(MeasuredHeight - _topCarouselLayout.MeasuredHeight).SetDuration(400).Start();
            _dragButton.Animate().SetInterpolator(new DecelerateInterpolator()).TranslationY(MeasuredHeight - _topCarouselLayout.MeasuredHeight).SetDuration(400).Start();
            _bottomMenuLayout?.Animate().SetInterpolator(new DecelerateInterpolator()).TranslationY((_bottomMenuLayout.MeasuredHeight + Context.GetPxValue(10))).SetDuration(400).Start();
        }

        /// <summary>
        /// Returns every translated view to 0 and sets the overview to Gone only when its animation
        /// ends, so it stays visible while sliding away.
        /// </summary>
        void HideProgramOverview()
        {
            _topCarouselLayout.Animate().SetInterpolator(new DecelerateInterpolator()).TranslationY(0).SetDuration(400).Start();
            _programOverviewLayout.Animate().SetInterpolator(new DecelerateInterpolator()).TranslationY(0).SetDuration(400).WithEndAction(new Java.Lang.Runnable(() =>
            {
                _programOverviewLayout.Visibility = ViewStates.Gone;
            })).Start(); //Had to use this.. would not work with a normal Action
            _dragButton.Animate().SetInterpolator(new DecelerateInterpolator()).TranslationY(0).SetDuration(400).Start();
            _bottomMenuLayout?.Animate().SetInterpolator(new DecelerateInterpolator()).TranslationY(0).SetDuration(400).Start();
        }

        /// <summary>
        /// Bound to the view model; only a change to false acts here by animating the overview
        /// closed, while opening happens through the drag handle. Values already written from this
        /// class match the field and are ignored.
        /// </summary>
        public bool ProgramOverviewVisible
        {
            get => _programOverviewVisible;
            set
            {
                if (_programOverviewVisible != value)
                {
                    _programOverviewVisible = value;

                    if (_programOverviewVisible == false)
                    {
                        HideProgramOverview();
                    }
                }
            }
        }

        #region Nudge

        /// <summary>
        /// A custom-option nudge is shown only in a manual program; outside one it is dropped
        /// unless it comes from the archive, in which case it goes on with no views and is reported
        /// as not available. Carousel nudges whose target is off screen execute NewMoveStart with
        /// the environment id instead and keep the message pending for NudgeEval to retry.
        /// </summary>
        void OnNudgeMessageReceived()
        {
            List<View> foundViews = null;

            if (NudgeMessage.NudgeItem == NudgeItem.PersonalTabs_CustomOption)
            {
                foundViews = GetNudgedViews(NudgeMessage.NudgeItem);

                if (!ViewModel.ProgramManager.IsInManualProgram())
                {
                    if (NudgeMessage.ShowFromArchive)
                    {
                        foundViews = null;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                foundViews = GetNudgedViews(NudgeMessage.NudgeItem);
            }

            if (NudgeMessage.IsTopCarouselNudge())
            {
                if (foundViews != null && IsNudgeViewVisible(foundViews[0]))
                {
                    DisplayNudgingMessage(foundViews);
                }
                else
                {
                    if (NewMoveStart != null && NewMoveStart.CanExecute(_nudgeMessage.EnvironmentID))
                    {
                        NewMoveStart.Execute(_nudgeMessage.EnvironmentID);
                    }
                }
            }
            else
            {
                DisplayNudgingMessage(foundViews);
            }
        }

        /// <summary>
        /// Motivational tips open a dialog without highlight windows; any other tip needs a found
        /// view, and without one it is reported through the not-available command when from the
        /// archive or the reset command otherwise.
        /// </summary>
        void DisplayNudgingMessage(List<View> foundViews)
        {
            if (NudgeMessage.TipType == TipType.Motivational)
            {
                NudgingMotivationalDialogViewModel.ShowMotivationalDialog(NudgeMessage, ViewModel.GetNudgeDialogButtons(NudgeMessage));
            }
            else
            {
                // Only the first found view is checked. An empty list from GetNudgedViews is
                // treated the same as no views.
                if (foundViews == null || foundViews.Count == 0 || foundViews[0] == null)
                {
                    if (NudgeMessage.ShowFromArchive)
                    {
                        ViewModel.NudgeItemNotAvailableCommand.Execute(NudgeMessage);
                    }
                    else
                    {
                        ViewModel.ResetNudgeItemCommand.Execute(NudgeMessage);
                    }

                    _nudgeMessage = null;
                    return;
                }

                if (foundViews != null && foundViews[0] != null)
                {
                    // One highlight rectangle is built per found view, so the custom-option case
                    // can highlight several visible cards at once.
                    var nudgeWindows = new List<NudgeRectangle>();
                    foreach (var foundView in foundViews)
                    {
                        nudgeWindows.Add(CreateNudgingWindow(foundView));
                    }

                    NudgingDialogViewModel.ShowNudgingDialog(NudgeMessage, ViewModel.GetNudgeDialogButtons(NudgeMessage), nudgeWindows);
                }
            }

            // Clearing the field means a later NudgeEval change will not show the same message
            // again.
            _nudgeMessage = null;
        }

        /// <summary>
        /// Converts a view into a highlight rectangle in window coordinates, with its size scaled
        /// by the view's current ScaleX and ScaleY.
        /// </summary>
        NudgeRectangle CreateNudgingWindow(View view)
        {
            int[] screenPos = new int[2];
            
            // NOTE!!
            // Ensure that GetLocationOnScreen not is used if not before WindowManager.LayoutParams.FlagLayoutNoLimits is used in dialog
            view.GetLocationInWindow(screenPos);

            int statusBarHeight = 0;
            // The status bar height is read from the platform dimension resource; if the lookup
            // fails it stays 0 and no offset is applied.
            int resourceId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                statusBarHeight = Resources.GetDimensionPixelSize(resourceId);
            }

            // Shifts Y up by the status bar height; for example, a view at window Y 300 with a
            // 72-pixel status bar gives 228.
            screenPos[1] = Math.Abs(screenPos[1] - statusBarHeight);

            var nudgeWindow = new NudgeRectangle
            {
                NudgeWindowHeight = view.Height * view.ScaleY,
                NudgeWindowWidth = view.Width * view.ScaleX,
                NudgeWindowX = screenPos[0],
                NudgeWindowY = screenPos[1],
            };

            return nudgeWindow;
        }

        /// <summary>
        /// Looks up the views a nudge item points at; the list can be empty, and the tag-based
        /// branches can add a null entry when FindViewWithTag finds no match.
        /// </summary>
        public List<View> GetNudgedViews(NudgeItem nugdeitem)
        {
            var returnViews = new List<View>();

            if (nugdeitem == NudgeItem.BottomMenu_Personal)
            {
                // The personal tab lives in the main activity's bottom menu, so an empty list is
                // returned when the current activity is not a MainActivity.
                var mainActivity = CrossCurrentActivity.Current.Activity as MainActivity;
                if (mainActivity == null)
                {
                    return returnViews;
                }

                returnViews.Add(mainActivity.BottomMenu.PersonalTab);
            }
            else if (nugdeitem == NudgeItem.PersonalTabs_CustomOption)
            {
                var childCount = _cardsContainer.CardsViewPager.ChildCount;
                var listenTabScreenPos = new int[2];
                for (var i = 0; i < childCount; i++)
                {
                    var curView = _cardsContainer.CardsViewPager.GetChildAt(i);

                    // we dont want currently selected tab
                    if (curView == _cardsContainer.CardsViewPager.Adapter.SelectedView)
                    {
                        continue;
                    }

                    curView.GetLocationOnScreen(listenTabScreenPos);
                    
                    // Is listenTab visible
                    if (listenTabScreenPos[0] + curView.MeasuredWidth >= 0 && listenTabScreenPos[0] <= MeasuredWidth)
                    {
                        returnViews.Add(curView);
                    }
                }
            }
            else if (NudgeMessage.IsQuickButtonNudge())
            {
                // Quick-button targets are searched only inside the selected card, and this branch
                // reads the NudgeMessage property rather than the parameter, so a message must
                // already be set.
                var selectedView = _cardsContainer.CardsViewPager.Adapter.SelectedView;
                if (selectedView != null)
                {
                    returnViews.Add(selectedView.FindViewWithTag(nugdeitem.ToNudgeItemTag()));
                }
            }
            else
            {
                // Any other item is searched by tag across this whole layout, which covers the
                // tags assigned in Initialize.
                returnViews.Add(FindViewWithTag(nugdeitem.ToNudgeItemTag()));
            }

            return returnViews;
        }

        /// <summary>
        /// Treats the view as visible only when its left edge is on screen and its right edge does
        /// not pass this layout's Right, so a carousel item partly scrolled off either side returns
        /// false.
        /// </summary>
        private bool IsNudgeViewVisible(View foundView)
        {
            if (foundView == null)
            {
                return false;
            }

            var homeTopMenusize = new int[2];
            foundView.GetLocationOnScreen(homeTopMenusize);
            var listenTabRightScreenPos = homeTopMenusize[0] + foundView.Width;

            // return false if element is missing or "outside" gandalf
            if (foundView == null || homeTopMenusize[0] < 0 || listenTabRightScreenPos > Right)
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Exported so it can be called by name from Java; it builds a notification bundle and
        /// passes it to the notification helper with a reporter that always says the app is active.
        /// </summary>
        [Export]
        public void ShowSettingsDialog()
        {
            var intent = new Bundle();
            intent.PutString("gn-type", "RFT");
            intent.PutString("message", "Yo");
            RosNotificationHelper.HandleNotification(new ActiveApplicationStateReporter(), AndroidRosRemoteNotificationInfo.Parse(intent), null, true);
        }

        public class ActiveApplicationStateReporter : IApplicationStateReporter
        {
            public bool IsApplicationActive => true;
        }

        /// <summary>
        /// Bound to DeviceVisible; a real change of visibility runs the same transition as a slider
        /// split so the streamer pair animates in or out.
        /// </summary>
        public bool IsStreamerVisible
        {
            get => _streamers.Visibility == ViewStates.Visible;
            set
            {
                var wasStreamerVisible = _streamers.Visibility == ViewStates.Visible;

                _streamers.Visibility = value ? ViewStates.Visible : ViewStates.Gone;

                if (wasStreamerVisible != value)
                {
                    OnSliderSplitPressed(_streamers, null);
                }
            }
        }

        /// <summary>
        /// Setting a non-null message immediately tries to resolve and show it; null only clears
        /// the pending message.
        /// </summary>
        public NudgeInformation NudgeMessage
        {
            get => _nudgeMessage;
            set
            {
                _nudgeMessage = value;

                if (_nudgeMessage != null)
                {
                    OnNudgeMessageReceived();
                }
            }
        }

        /// <summary>
        /// Bound to the carousel's EvalNudging; turning it true re-runs a pending carousel nudge.
        /// </summary>
        public bool NudgeEval
        {
            get => _nudgeEval;
            set
            {
                _nudgeEval = value;
                if (_nudgeEval && NudgeMessage != null && NudgeMessage.IsTopCarouselNudge())
                {
                    OnNudgeMessageReceived();
                }
            }
        }

        public ICommand NewMoveStart { get; set; }

        #region Bindable Properties

        /// <summary>
        /// The getter always returns false; the setter plays the show animation on true and, if the
        /// banner is visible, the hide animation on false, which ends by setting it Gone.
        /// </summary>
        public bool ShowHomeNotification
        {
            get => false;
            set
            {
                if (value)
                {
                    _notificationView.Visibility = ViewStates.Visible;
                    _notificationView.StartAnimation(AnimationUtils.LoadAnimation(Context, Resource.Animation.applogin_animation_show));
                }
                else
                {
                    if (_notificationView.Visibility == ViewStates.Visible)
                    {
                        var hideNotification = AnimationUtils.LoadAnimation(Context, Resource.Animation.applogin_animation_hide);
                        hideNotification.AnimationEnd += HideNotificationView;
                        _notificationView.StartAnimation(hideNotification);
                    }
                }
            }
        }

        /// <summary>
        /// Bound one way from the view model: any value other than Enable sets _isDisabled, and the
        /// getter always returns Enable.
        /// </summary>
        public HomeDisableStateEnum HomeDisableStateSetter
        {
            get => HomeDisableStateEnum.Enable;
            set => _isDisabled = value == HomeDisableStateEnum.Enable ? false : true;
        }
        #endregion

        /// <summary>
        /// Detaches the handlers attached in Initialize only on an explicit dispose, before the
        /// base class releases the view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dragButton.Touch -= OnDragButtonTouched;

                _volumes.SplitPressed -= OnSliderSplitPressed;
                _streamers.SplitPressed -= OnSliderSplitPressed;
            }

            base.Dispose(disposing);
        }
    }
}
