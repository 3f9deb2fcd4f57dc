/*
 * Provides a frequency band selector: a bar view and a sine curve under two draggable sliders,
 * each carrying a half-transparent pane that shades the area outside the selected band, plus
 * markers for default values. View-model values arrive through the bindings in OnPrepareControl.
 * Their setters turn each value's Position, a fraction of the slider travel, into a horizontal
 * translation and animate the slider and its pane there. A touch drag moves a slider freely within
 * the range that FrequencyValues allows and tracks the nearest value; on release the matching
 * select command is executed, and the view model's answer flows back through the setters.
 * Placement needs a finished layout, because every translation is derived from the sliders'
 * laid-out Left edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Gandalf.Droid.Extensions;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Common;

namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    [Register("TSGNoise")]
    public class TSGNoise : ViewGroupBase<TSGNoise, TSGNoiseViewModel>, View.IOnTouchListener
    {
        private TSGBarView barView;
        /// <summary>
        /// Backs Running and starts true, so the bar animates until a binding says otherwise;
        /// barView.Running is only true while this and Enabled are both true.
        /// </summary>
        private bool barAnimationRunning = true;
        private TSGSinCurve amplitude;

        /// <summary>
        /// Each pane is a full-width overlay laid out against its slider's centre and translated
        /// with that slider, so it covers everything outside the band.
        /// </summary>
        private View leftPane;
        private TSGNoiseSlider leftSlider;
        private View rightPane;
        private TSGNoiseSlider rightSlider;
        private TSGDefaultIndicator leftDefaultIndicator;
        private TSGDefaultIndicator rightDefaultIndicator;
        private View sliderLine;

        /// <summary>
        /// Stays true until the first OnLayout. That layout places sliders and markers without
        /// animation, because before layout the sliders' Left values are zero and the travel would
        /// be zero.
        /// </summary>
        private bool needInitSlidersPosition = true;

        /// <summary>
        /// Values last accepted from the view model; an idle slider rests at these.
        /// </summary>
        TSGFrequenceValue leftFrequenceValue;
        TSGFrequenceValue rightFrequenceValue;

        /// <summary>
        /// Values under each slider during a drag, or the last ones set by the view model; they
        /// pick a short or long animation in the setters and are passed to the select commands on
        /// release.
        /// </summary>
        TSGFrequenceValue currentLeftFrequenceValue;
        TSGFrequenceValue currentRightFrequenceValue;

        TSGFrequenceValue leftFrequenceDefaultValue;
        TSGFrequenceValue rightFrequenceDefaultValue;
        /// <summary>
        /// The selectable values; GetMinForSide, GetMaxForSide and FindClosedFrequenceByPCT scan
        /// them in list order.
        /// </summary>
        List<TSGFrequenceValue> frequencyValues;

        MvxCommand<TSGFrequenceValue> selectLeftFrequenceCommand;
        MvxCommand<TSGFrequenceValue> selectRightFrequenceCommand;

        /// <summary>
        /// A non-null value hides the sliders and markers off screen and is forwarded to barView.
        /// </summary>
        TSGNatureAnimation natureAnimation;

        public TSGNoise(Context context) : base(context)
        {
            Initialize();
        }

        public TSGNoise(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public TSGNoise(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Builds every child once. The AddView order is the drawing order, so the sliders and
        /// labels are drawn above the panes, the bar and the curve.
        /// </summary>
        private void Initialize()
        {
            this.SetBackgroundColor(Color.Transparent);
            // Sliders are laid out taller than this view, reaching padding below its bottom, so
            // the children must not be clipped.
            this.SetClipChildren(false);

            SelectedFeatureLabel = new LabelControl(Context);
            SelectedFeatureValueLabel = new LabelControl(Context);
            SelectedFeatureValueLabel.SetIncludeFontPadding(false);

            barView = new TSGBarView(Context);
            amplitude = new TSGSinCurve(Context);

            leftPane = new View(Context);
            leftSlider = new TSGNoiseSlider(Context) { ThumbID = UITestIDs.FrequencySliderHighPass };
            rightPane = new View(Context);
            rightSlider = new TSGNoiseSlider(Context) { ThumbID = UITestIDs.FrequencySliderLowPass };
            sliderLine = new View(Context);

            leftDefaultIndicator = new TSGDefaultIndicator(Context);
            rightDefaultIndicator = new TSGDefaultIndicator(Context);

            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

            this.AddView(barView, layoutParams);
            this.AddView(amplitude, layoutParams);
            AddView(leftPane, layoutParams);
            AddView(rightPane, layoutParams);
            AddView(sliderLine, layoutParams);

            AddView(leftDefaultIndicator, layoutParams);
            AddView(rightDefaultIndicator, layoutParams);

            AddView(leftSlider, layoutParams);
            AddView(rightSlider, layoutParams);

            AddView(SelectedFeatureLabel, layoutParams);
            AddView(SelectedFeatureValueLabel, layoutParams);

            // An alpha of 128 makes the panes half-transparent black.
            leftPane.SetBackgroundColor(new Color(0, 0, 0, 128));
            rightPane.SetBackgroundColor(new Color(0, 0, 0, 128));

            sliderLine.SetBackgroundColor(SharedThemeManager.DarkTheme.SliderTrack.ToDroidColor());

            needInitSlidersPosition = true;

            this.SetOnTouchListener(this);
        }

        /// <summary>
        /// Lays children out at their untranslated spots: the left slider at x 0 and the right
        /// slider flush with the right edge. That makes rightSlider.Left - leftSlider.Left the
        /// travel used by every position calculation; for example, a width of 1000 and a slider
        /// width of 100 give a travel of 900.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // 20 dp converted to pixels.
            var padding = (int)(20 * Context.Resources.DisplayMetrics.Density);

            var width = r - l;
            var height = b - t - padding / 2;

            // A one-pixel track line sitting just above the bottom half-padding.
            sliderLine.Layout(0, b - t - padding / 2 - 1, width, height);

            barView.Layout(0, SelectedFeatureLabel.MeasuredHeight, width, height);

            amplitude.Layout(0, SelectedFeatureLabel.MeasuredHeight, width, height);

            SelectedFeatureLabel.Layout(padding, 0, SelectedFeatureLabel.MeasuredWidth + padding, SelectedFeatureLabel.MeasuredHeight);
            SelectedFeatureValueLabel.Layout(padding, SelectedFeatureLabel.MeasuredHeight, SelectedFeatureValueLabel.MeasuredWidth + padding, SelectedFeatureLabel.MeasuredHeight + SelectedFeatureValueLabel.MeasuredHeight);

            // The left pane is a full width that ends at the left slider's centre, so after
            // translation it covers everything left of that centre.
            leftPane.Layout(leftSlider.MeasuredWidth / 2 - width, 0, leftSlider.MeasuredWidth / 2, height);
            leftSlider.Layout(0, 0, leftSlider.MeasuredWidth, b - t + padding);
            // Both markers are squares one slider width wide at the sliders' foot and start at x
            // 0, so both their translations are measured from the left edge.
            leftDefaultIndicator.Layout(0, b - t + padding - leftSlider.MeasuredWidth, leftSlider.MeasuredWidth, b - t + padding);
            rightDefaultIndicator.Layout(0, b - t + padding - leftSlider.MeasuredWidth, leftSlider.MeasuredWidth, b - t + padding);

            // The right pane starts at the right slider's centre and extends a full width past the
            // right edge.
            rightPane.Layout(width - (rightSlider.MeasuredWidth / 2), 0, width - (rightSlider.MeasuredWidth / 2) + width, height);
            rightSlider.Layout(width - rightSlider.MeasuredWidth, 0, width, b - t + padding);

            // Only the first layout snaps sliders and markers into place; later moves are animated
            // by the setters.
            if (needInitSlidersPosition)
            {
                RecalculateDefaultSliderIndicators();
                RecalculateSliders();

                needInitSlidersPosition = false;
            }
        }

        /// <summary>
        /// The labels are measured here because OnLayout reads their MeasuredWidth and
        /// MeasuredHeight.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            ViewExtensions.MeasureExactWidthAndHeight(leftSlider, widthMeasureSpec, heightMeasureSpec);
            ViewExtensions.MeasureExactWidthAndHeight(rightSlider, widthMeasureSpec, heightMeasureSpec);
            SelectedFeatureLabel.Measure(-2, -2);
            SelectedFeatureValueLabel.Measure(-2, -2);
        }

        public MvxCommand<TSGFrequenceValue> SelectLeftFrequenceCommand { get => selectLeftFrequenceCommand; set => selectLeftFrequenceCommand = value; }

        public MvxCommand<TSGFrequenceValue> SelectRightFrequenceCommand { get => selectRightFrequenceCommand; set => selectRightFrequenceCommand = value; }

        public TSGNatureAnimation NatureAnimation
        {
            get { return natureAnimation; }
            set
            {
                natureAnimation = value;
                barView.NatureAnimation = value;
                AdjustLayout();
            }
        }
        public TSGFrequenceValue LeftFrequenceValue
        {
            get { return leftFrequenceValue; }
            set
            {
                // fast is true when a drag already reached this value, since
                // currentLeftFrequenceValue is updated during Move. The slider then only needs a
                // 100 ms settle, while a value arriving any other way animates over 1000 ms.
                var fast = currentLeftFrequenceValue == value;

                currentLeftFrequenceValue = value;

                // The slider moves only when SetProperty reports a change.
                if (this.SetProperty(ref leftFrequenceValue, value))
                {
                    MoveLeftIntoPlace(fast);
                }
            }
        }

        /// <summary>
        /// Animates the pane and the slider together to the same target. It is skipped while the
        /// view has no width; the first OnLayout places them instead.
        /// </summary>
        private void MoveLeftIntoPlace(bool fast = false)
        {
            if (Width > 0)
            {
                leftPane.Animate().TranslationX(GetLeftXPosition()).SetDuration(fast ? 100 : 1000).Start();
                leftSlider.Animate().TranslationX(GetLeftXPosition()).SetDuration(fast ? 100 : 1000).Start();
            }
        }

        private void MoveRightIntoPlace(bool fast = false)
        {
            if (Width > 0)
            {
                rightPane.Animate().TranslationX(GetRightXPosition()).SetDuration(fast ? 100 : 1000).Start();
                rightSlider.Animate().TranslationX(GetRightXPosition()).SetDuration(fast ? 100 : 1000).Start();
            }
        }

        /// <summary>
        /// The marker is hidden when there is no default value, the control is not running or not
        /// enabled, or a nature animation is set; it then goes two slider widths left of the view.
        /// </summary>
        private float GetLeftDefaultXPosition()
        {
            if (leftFrequenceDefaultValue == null || !Running || !Enabled || NatureAnimation != null)
            {
                return -2 * leftSlider.Width;
            }

            // With a travel of 900 and a Position of 0.25, the marker moves 225 px from x 0.
            var delta = (rightSlider.Left - leftSlider.Left);

            return delta * leftFrequenceDefaultValue.Position;
        }

        /// <summary>
        /// The right marker is laid out at x 0 like the left one, so unlike the right slider its
        /// translation is travel times Position with nothing subtracted.
        /// </summary>
        private float GetRightDefaultXPosition()
        {
            if (rightFrequenceDefaultValue == null || !Running || !Enabled || NatureAnimation != null)
            {
                return -2 * leftSlider.Width;
            }

            var delta = (rightSlider.Left - leftSlider.Left);

            return delta * rightFrequenceDefaultValue.Position;
        }

        private float GetLeftXPosition()
        {
            if (leftFrequenceValue == null || !Running || !Enabled || NatureAnimation != null)
            {
                return -2 * leftSlider.Width;
            }

            var delta = (rightSlider.Left - leftSlider.Left);
            return delta * leftFrequenceValue.Position;
        }


        /// <summary>
        /// The right slider is laid out at the right end, so its translation is measured back from
        /// there. With a travel of 900, a Position of 0.75 gives -225 and a Position of 1 gives 0.
        /// In the hidden case it is pushed two slider widths to the right, off screen.
        /// </summary>
        private float GetRightXPosition()
        {
            if (rightFrequenceValue == null || !Running || !Enabled || NatureAnimation != null)
            {
                return 2 * rightSlider.Width;
            }

            var delta = (rightSlider.Left - leftSlider.Left);

            return delta * rightFrequenceValue.Position - delta;
        }

        public TSGFrequenceValue RightFrequenceValue
        {
            get { return rightFrequenceValue; }
            set
            {
                var fast = currentRightFrequenceValue == value;

                currentRightFrequenceValue = value;

                if (this.SetProperty(ref rightFrequenceValue, value))
                {
                    MoveRightIntoPlace(fast);
                }
            }
        }

        /// <summary>
        /// The marker jumps without animation. A null value leaves the marker where it was.
        /// </summary>
        public TSGFrequenceValue LeftFrequenceDefaultValue
        {
            get { return leftFrequenceDefaultValue; }
            set
            {
                if (this.SetProperty(ref leftFrequenceDefaultValue, value))
                {
                    if (leftFrequenceDefaultValue != null)
                    {
                        leftDefaultIndicator.TranslationX = GetLeftDefaultXPosition();
                    }
                }
            }
        }

        public TSGFrequenceValue RightFrequenceDefaultValue
        {
            get { return rightFrequenceDefaultValue; }
            set
            {
                if (this.SetProperty(ref rightFrequenceDefaultValue, value))
                {
                    if (rightFrequenceDefaultValue != null)
                    {
                        rightDefaultIndicator.TranslationX = GetRightDefaultXPosition();
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the list without moving anything; the new list is used by the next drag.
        /// </summary>
        public List<TSGFrequenceValue> FrequencyValues { get => frequencyValues; set => this.SetProperty(ref frequencyValues, value); }

        /// <summary>
        /// Bound to the view model's Selected. Changing it also shows or hides the sliders and
        /// markers through AdjustLayout.
        /// </summary>
        public bool Running
        {
            get { return barAnimationRunning; }
            set
            {
                barAnimationRunning = value;
                barView.Running = barAnimationRunning && Enabled;
                AdjustLayout();
            }
        }

        /// <summary>
        /// Repeated assignments of the same value are ignored. While disabled, OnTouch returns
        /// false and the sliders and markers are hidden.
        /// </summary>
        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                if (base.Enabled != value)
                {
                    base.Enabled = value;
                    barView.Running = value && barAnimationRunning;
                    AdjustLayout();
                }
            }
        }

        /// <summary>
        /// Runs whenever a visibility condition changes. Markers jump and sliders animate at the
        /// slow 1000 ms speed; the Width check skips the sliders before the first layout.
        /// </summary>
        private void AdjustLayout()
        {
            barView.Enabled = Enabled;

            RecalculateDefaultSliderIndicators();

            if (leftSlider.Width > 0)
            {
                MoveLeftIntoPlace();
                MoveRightIntoPlace();
            }
        }

        private void RecalculateDefaultSliderIndicators()
        {
            leftDefaultIndicator.TranslationX = GetLeftDefaultXPosition();
            rightDefaultIndicator.TranslationX = GetRightDefaultXPosition();
        }

        /// <summary>
        /// Instant placement of each slider and its pane, used on the first layout.
        /// </summary>
        private void RecalculateSliders()
        {
            leftSlider.TranslationX = leftPane.TranslationX = GetLeftXPosition();
            rightSlider.TranslationX = rightPane.TranslationX = GetRightXPosition();
        }

        public LabelControl SelectedFeatureLabel { get; set; }
        public LabelControl SelectedFeatureValueLabel { get; set; }
        /// <summary>
        /// Wires the curve amplitude, the running and enabled states, the current and default
        /// values, the value list, both commands and the nature animation to the view model.
        /// </summary>
        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<TSGNoise, TSGNoiseViewModel> set)
        {
            set.Bind(amplitude).For(v => v.Amplitude).To(m => m.Amplitude);
            set.Bind(this).For(v => v.Running).To(m => m.Selected);
            set.Bind(this).For(v => v.Enabled).To(m => m.Enabled);
            set.Bind(this).For(v => v.LeftFrequenceValue).To(m => m.LeftValue);
            set.Bind(this).For(v => v.LeftFrequenceDefaultValue).To(m => m.LeftDefaultValue);
            set.Bind(this).For(v => v.RightFrequenceValue).To(m => m.RightValue);
            set.Bind(this).For(v => v.RightFrequenceDefaultValue).To(m => m.RightDefaultValue);
            set.Bind(this).For(v => v.FrequencyValues).To(m => m.Values);
            set.Bind(this).For(v => v.SelectLeftFrequenceCommand).To(m => m.SelectLeftFrequenceCommand);
            set.Bind(this).For(v => v.SelectRightFrequenceCommand).To(m => m.SelectRightFrequenceCommand);
            set.Bind(this).For(v => v.NatureAnimation).To(m => m.NatureAnimation);
        }

        /// <summary>
        /// Handles multi-touch dragging. Each slider keeps the id of the pointer holding it in
        /// PointerId, with -1 meaning free. The method returns true while enabled so the view keeps
        /// receiving the later events of a gesture.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            if (Enabled)
            {
                for (int i = 0; i < e.PointerCount; i++)
                {
                    // The masked action is the same for every pointer in one event; the loop
                    // checks each pointer against it.
                    var action = e.ActionMasked;
                    var pointerId = e.GetPointerId(i);
                    if (action == MotionEventActions.Down || action == MotionEventActions.PointerDown)
                    {
                        var x = e.GetX(i);
                        // The hit test uses the laid-out bounds shifted by the current
                        // translation; where both sliders overlap, the left one wins.
                        if (leftSlider.Left + leftSlider.TranslationX <= x && x <= leftSlider.Right + leftSlider.TranslationX)
                        {
                            if (leftSlider.PointerId == -1)
                            {
                                leftSlider.PointerId = pointerId;
                                leftSlider.Highligted = true;
                                // OffsetTouch is the slider centre minus the touch x. Keeping it
                                // during the drag stops the centre from jumping to the finger.
                                leftSlider.OffsetTouch = leftSlider.Right + leftSlider.TranslationX - leftSlider.Width / 2 - x;
                            }
                        }
                        else if (rightSlider.Left + rightSlider.TranslationX <= x && x <= rightSlider.Right + rightSlider.TranslationX)
                        {
                            if (rightSlider.PointerId == -1)
                            {
                                rightSlider.PointerId = pointerId;
                                rightSlider.Highligted = true;
                                // Same centre-minus-touch offset, computed from the right slider's
                                // Left edge.
                                rightSlider.OffsetTouch = rightSlider.Left + rightSlider.TranslationX + rightSlider.Width / 2 - x;
                            }
                        }
                    }
                    else if (action == MotionEventActions.Up || action == MotionEventActions.PointerUp)
                    {
                        // Only the pointer that actually went up releases its slider.
                        if (i == e.ActionIndex)
                        {
                            if (leftSlider.PointerId == pointerId)
                            {
                                leftSlider.PointerId = -1;
                                leftSlider.Highligted = false;

                                // When the drag ended on the value already committed, no property
                                // change will move the slider, so it is snapped back here over 100
                                // ms from where the finger left it.
                                if (currentLeftFrequenceValue == leftFrequenceValue)
                                {
                                    MoveLeftIntoPlace(true);
                                }

                                // The command receives the nearest value, and whatever the view
                                // model commits comes back through LeftFrequenceValue.
                                if (selectLeftFrequenceCommand != null && selectLeftFrequenceCommand.CanExecute(currentLeftFrequenceValue))
                                {
                                    selectLeftFrequenceCommand.Execute(currentLeftFrequenceValue);
                                }
                            }
                            if (rightSlider.PointerId == pointerId)
                            {
                                rightSlider.PointerId = -1;
                                rightSlider.Highligted = false;

                                // Same snap-back as on the left side, for the right slider.
                                if (currentRightFrequenceValue == rightFrequenceValue)
                                {
                                    MoveRightIntoPlace(true);
                                }

                                if (selectRightFrequenceCommand != null && selectRightFrequenceCommand.CanExecute(currentRightFrequenceValue))
                                {
                                    selectRightFrequenceCommand.Execute(currentRightFrequenceValue);
                                }
                            }
                        }
                    }
                    else if (action == MotionEventActions.Move)
                    {
                        TSGNoiseSlider slider = null;
                        float reverseOffset = 0;
                        // The travel between the two untranslated slider positions.
                        var delta = (rightSlider.Left - leftSlider.Left);
                        if (leftSlider.PointerId == pointerId)
                        {
                            slider = leftSlider;
                            var pane = leftPane;
                            // reverseOffset is the left slider's untranslated centre, so x +
                            // OffsetTouch - reverseOffset is the new translation, and dividing by
                            // the travel gives the position. Example: slider width 100, travel
                            // 900, centre dragged to 275: (275 - 50) / 900 = 0.25, a translation
                            // of 225.
                            reverseOffset = slider.Right - slider.Width / 2;

                            var position = (e.GetX(i) + slider.OffsetTouch - reverseOffset) / delta;
                            currentLeftFrequenceValue = FindClosedFrequenceByPCT(position, TSGFrequenceSide.AllSides);

                            // The position is clamped between the first and last values allowed
                            // for the left side, skipping the right slider's current value. The
                            // slider moves continuously, while the current value snaps to the
                            // nearest value across all sides.
                            position = Math.Max(position, GetMinForSide(TSGFrequenceSide.LeftSide).Position);
                            position = Math.Min(position, GetMaxForSide(TSGFrequenceSide.LeftSide).Position);

                            currentLeftFrequenceValue = FindClosedFrequenceByPCT(position, TSGFrequenceSide.AllSides);

                            slider.TranslationX = position * delta;
                            pane.TranslationX = position * delta;
                        }
                        else if (rightSlider.PointerId == pointerId)
                        {
                            slider = rightSlider;
                            var pane = rightPane;

                            // Subtracting half the width here makes position 1 the right end. With
                            // a width of 1000, a slider of 100 and the centre at 700: (700 - 50) /
                            // 900 ≈ 0.72, a translation of 650 - 900 = -250.
                            reverseOffset = slider.Width / 2.0f;

                            var position = (e.GetX(i) + slider.OffsetTouch - reverseOffset) / delta;
                            currentRightFrequenceValue = FindClosedFrequenceByPCT(position, TSGFrequenceSide.AllSides);

                            // Same clamping as the left side, skipping the left slider's current
                            // value.
                            position = Math.Max(position, GetMinForSide(TSGFrequenceSide.RightSide).Position);
                            position = Math.Min(position, GetMaxForSide(TSGFrequenceSide.RightSide).Position);

                            currentRightFrequenceValue = FindClosedFrequenceByPCT(position, TSGFrequenceSide.AllSides);

                            slider.TranslationX = position * delta - delta;
                            pane.TranslationX = position * delta - delta;
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the last matching value in list order, so it is the maximum only if
        /// FrequencyValues is ordered by position. An item matches when either side is AllSides or
        /// the sides agree; an item equal in Value to the opposite slider's current value is
        /// skipped. Returns null when nothing matches.
        /// </summary>
        public TSGFrequenceValue GetMaxForSide(TSGFrequenceSide side)
        {
            TSGFrequenceValue result = null;

            foreach (var item in FrequencyValues)
            {
                if (side == TSGFrequenceSide.AllSides || side == item.Side || item.Side == TSGFrequenceSide.AllSides)
                {
                    if (side == TSGFrequenceSide.LeftSide && currentRightFrequenceValue.Value == item.Value)
                    {
                        continue;
                    }

                    if (side == TSGFrequenceSide.RightSide && currentLeftFrequenceValue.Value == item.Value)
                    {
                        continue;
                    }

                    result = item;
                }
            }

            return result;
        }

        /// <summary>
        /// Works like GetMaxForSide with the same matching and skipping rules, but returns the
        /// first match in list order.
        /// </summary>
        public TSGFrequenceValue GetMinForSide(TSGFrequenceSide side)
        {

            foreach (var item in FrequencyValues)
            {
                if (side == TSGFrequenceSide.AllSides || side == item.Side || item.Side == TSGFrequenceSide.AllSides)
                {
                    if (side == TSGFrequenceSide.LeftSide && currentRightFrequenceValue.Value == item.Value)
                    {
                        continue;
                    }

                    if (side == TSGFrequenceSide.RightSide && currentLeftFrequenceValue.Value == item.Value)
                    {
                        continue;
                    }

                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans linearly for the smallest distance between item.Position and position. The strict
        /// less-than keeps the earliest item on ties; with positions 0, 0.5 and 1, an input of 0.3
        /// gives 0.5 and 0.25 gives 0. Returns null when the list is empty or nothing matches the
        /// side.
        /// </summary>
        public TSGFrequenceValue FindClosedFrequenceByPCT(float position, TSGFrequenceSide side = TSGFrequenceSide.AllSides)
        {
            TSGFrequenceValue result = null;

            var minDelta = float.MaxValue;

            foreach (var item in FrequencyValues)
            {
                if (side == TSGFrequenceSide.AllSides || side == item.Side || item.Side == TSGFrequenceSide.AllSides)
                {
                    if (Math.Abs(item.Position - position) < minDelta)
                    {
                        minDelta = (float)Math.Abs(item.Position - position);
                        result = item;
                    }
                }
            }

            return result;
        }
    }
}
