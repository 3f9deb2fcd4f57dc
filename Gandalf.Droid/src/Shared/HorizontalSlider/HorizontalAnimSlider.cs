/*
 * A horizontal slider built as a ViewGroup from a track view (SliderBack) and an animated thumb
 * (VolumeThumbAnim), with the track laid out between the thumb's centre positions at the two ends.
 * Initialize reads styled attributes, adds the children and, depending on the slider style, sets
 * up an MvvmCross binding set; values pushed from the model arrive through ActualValueFloat and
 * move the thumb with AnimateValue. Touches either jump to the tapped value, drag the thumb live
 * through OnSliderValueChanging, or on release snap to the nearest step or report the fraction
 * through ValueToModel and OnSliderValueChanged. OnMeasure fills canvasWidth and canvasHeight,
 * which every position formula depends on, so positions are only meaningful after a measure pass.
 * The isInAnimation flag is shared by AnimateValue, ActualValueFloat and OnLayout so that layout
 * passes do not reset the thumb mid-animation.
 */
using Android.Animation;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Home;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using System;
using System.Linq;
using System.Windows.Input;

namespace Gandalf.Droid.Shared.HorizontalSlider
{
    ///<summary>
    /// Horizontal slider.
    ///</summary>
    public class HorizontalAnimSlider : ViewGroup, IMvxBindingContextOwner
    {
        /// <summary>
        /// Thumb child view; its position object tracks the logical x and the selection state
        /// separately from the view's own X.
        /// </summary>
        private VolumeThumbAnim thumb;
        private SliderBack sliderback;
        /// <summary>
        /// Either the index of the matching preset in DefaultValues or the single preset value
        /// itself; passed to the track's default marker.
        /// </summary>
        private float defaultValue;
        private float defaultValueFloat;     // for (1,2,3 levels customizes) rather than percentage (0,0.25,0.5, 0.75,1) range
        /// <summary>
        /// Extra distance past the track's right edge used when clamping a touch beyond the end, so
        /// the computed fraction exceeds 1 and is then capped.
        /// </summary>
        private float margin = 2f * ThumbPosition.RADIUS;
        /// <summary>
        /// Set in OnMeasure; when the thumb is shown this is the thumb's measured height, and
        /// canvasWidth - canvasHeight is the thumb's travel range.
        /// </summary>
        private int canvasHeight;
        private int canvasWidth;
        private int SliderWidth;
        private float thumbWidth;
        private int actualValue;
        private float actualValueFloat;     // for percentage (0,0.25,0.5, 0.75,1) range
        private int steps;                  // total number of steps
        private string title;
        /// <summary>
        /// OnSliderValueChanged receives final values through ValueToModel; OnSliderValueChanging
        /// receives live values during a tap or drag.
        /// </summary>
        public ICommand OnSliderValueChanged { get ; set; }
        public ICommand OnSliderValueChanging { get; set; }

        private float[] defaultValues;
        private bool showThumb;
        private bool showSteps;
        private bool snapToNearest;
        private int SliderStyle;
        private bool mEnabled = true;
        /// <summary>
        /// Starts true, so the children stay disabled and touches are ignored until IsMuted is set
        /// to false.
        /// </summary>
        private bool mMuted = true;
        /// <summary>
        /// The first layout with a known height animates the thumb into place; later layouts set
        /// its X directly.
        /// </summary>
        private bool isFirstLayot = true;
        private bool isInAnimation = false;

        ///<summary>
        ///The current position of the thumb. Does not trigger a callback on the 'PositionChanged'
        /// delegate.
        ///</summary>
        public int ActualValue
        {
            get { return actualValue; }
            set { actualValue = value; }
        }

        /// <summary>
        /// Default Value
        /// </summary>
        public float DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
        /// <summary>
        /// Set Default Value as array since this property belongs to AdvanceTuning sliders. Used for both ADM and DFC built-in sliders, so they can be 
        /// set to a specific value (like 0%, 33%, 50%, 100%, etc) so that the icons change. 
        /// Currently being used for SoundEnhancer and Diffuse default values.
        /// </summary>
        public float[] DefaultValues
        {
            get { return defaultValues; }
            set
            {
                defaultValues = value;
                // Only a one-element array updates DefaultValue and the track marker, and only if
                // it differs by more than float.Epsilon; longer arrays are kept for the
                // DefaultValueFloat lookup and SnapToNearest.
                if (value != null && value.Length == 1 && Math.Abs(DefaultValue - value.First()) > float.Epsilon)
                {
                    DefaultValue = value.FirstOrDefault();
                    sliderback.setDefaultValue(DefaultValue);
                }
            }
        }

        public float DefaultValueFloat
        {
            get 
            { 
                return defaultValueFloat;         
            }
            set
            {
                //if defaultValues has been assigned
                defaultValueFloat = value;
                // With presets, DefaultValue becomes the index of the first matching preset, or 0
                // if none matches; for example DefaultValues {0, 0.5, 1} and value 0.5 give
                // DefaultValue 1, which reaches the track at the next setInternalValues or
                // AnimateValue end.
                if (DefaultValues != null && DefaultValues.Length != 0)
                {
                    DefaultValue = 0;
                    for (int i = 0; i < DefaultValues.Length; i++)
                    {
                        if (Math.Abs(defaultValueFloat - defaultValues[i]) < float.Epsilon)
                        {
                            DefaultValue = i;
                            break;
                        }
                    }
                }
                else
                {
                    sliderback.DefaultValueFloat = defaultValueFloat;
                }
            }               
        }

        ///<summary>
        ///The current position of the thumb. A callback on the position changed
        ///delegate and model value is being triggered.
        ///</summary>
        public float ActualValueFloat
        {
            get { return actualValueFloat; }
            set
            {
                actualValueFloat = value;
                // Clearing the flag first makes every bound value start a new animation even while
                // an earlier one is running.
                isInAnimation = false;
                AnimateValue(actualValueFloat);
            }
        }


        public new bool IsEnabled
        {
            get { return mEnabled; }
            set
            {
                mEnabled = value;
                // Children are enabled only when the slider is enabled and not muted.
                if (sliderback != null)
                {
                    sliderback.setEnabled(value && !mMuted);
                    thumb.SetEnabled(value && !mMuted);
                }
            }
        }

        public bool IsMuted
        {
            get { return mMuted; }
            set
            {
                mMuted = value;
                // Muting also disables; unmuting always re-enables, whatever IsEnabled was before.
                IsEnabled = !mMuted;
                if (thumb != null)
                {
                    thumb.SetMuted(mMuted);
                }
            }
        }

        ///<summary>
        ///Sets the number of steps the slider has.
        ///</summary>
        public int Steps
        {
            get { return steps; }
            set
            {
                steps = value;
                // Zero or fewer steps hides the slider entirely (Gone takes no layout space).
                if (steps > 0)
                {
                    Visibility = ViewStates.Visible;
                }
                else
                {
                    Visibility = ViewStates.Gone;
                }
                Invalidate();
            }
        }
    
        ///<summary>
        ///Gets or sets the title.
        ///</summary>
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public HorizontalAnimSlider(Context context) : base(context)
        {
            Initialize(context, null, Resource.Style.Theme_robotoslider);

        }
        public HorizontalAnimSlider(Context context, int defStyle) : base(context)
        {
            Initialize(context, null, defStyle);
        }
        public HorizontalAnimSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The attribute set's own style attribute serves as the default style.
            Initialize(context, attrs, attrs.StyleAttribute);
        }
        public HorizontalAnimSlider(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs, defStyle);
        }
        private void Initialize(Context context, IAttributeSet attrs, int defStyle)
        {
            // Defaults when unset: thumb width -1, showThumb, showSteps and snapToNearest true,
            // style 0; Recycle must come after all reads.
            var a = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.HorizontalSlider, 0, defStyle);
            thumbWidth = a.GetDimension(Resource.Styleable.HorizontalSlider_sliderThumbWidth, -1);
            showThumb = a.GetBoolean(Resource.Styleable.HorizontalSlider_showThumb, true);
            showSteps = a.GetBoolean(Resource.Styleable.HorizontalSlider_showSteps, true);
            snapToNearest = a.GetBoolean(Resource.Styleable.HorizontalSlider_snapToNearest, true);
            SliderStyle = a.GetInteger(Resource.Styleable.HorizontalSlider_sliderStyle, 0);
            a.Recycle();

            actualValue = 0;
            // Initial position is 75% of the travel with five steps until bindings supply values.
            actualValueFloat = 0.75f;
            steps = 5;

            sliderback = new SliderBack(context, defStyle);
            AddView(sliderback);
            // Children start disabled; enabling comes only through IsEnabled and IsMuted.
            sliderback.setEnabled(false);

            // The thumb is created even when hidden because the position formulas and animations
            // reference it.
            thumb = new VolumeThumbAnim(context, attrs, defStyle);
            if (showThumb)
            {
                AddView(thumb);
                thumb.SetEnabled(false);
            }

            // The style is matched against integer resources; Volume and Advanced share the same
            // bindings, and any other style creates no bindings and leaves BindingContext unset.
            if (SliderStyle == context.Resources.GetInteger(Resource.Integer.SliderStyle_SoundEnhancer))
            {
                BindSoundEnhancer(context);
            }
            else if (SliderStyle == context.Resources.GetInteger(Resource.Integer.SliderStyle_Volume))
            {
                BindVolume(context);
            }
            else if (SliderStyle == context.Resources.GetInteger(Resource.Integer.SliderStyle_Advanced))
            {
                BindVolume(context);
            }
        }
        void BindVolume(Context context)
        {
            // The hosting context must implement IMvxLayoutInflaterHolder, otherwise this cast
            // throws.
            BindingContext = new MvxAndroidBindingContext(context, (IMvxLayoutInflaterHolder)context);

            // DelayBind defers building the set until a DataContext is assigned.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<HorizontalAnimSlider, SliderViewModel>();

                set.Bind(this).For(t => t.OnSliderValueChanged)
                    .To(m => m.SlideChanged);
                set.Bind(this).For(t => t.OnSliderValueChanging)
                  .To(m => m.SlideChanging);
                // Binding the model value to ActualValueFloat makes each model update animate the
                // thumb.
                set.Bind(this).For(t => t.ActualValueFloat).To(m => m.Value);
                set.Bind(this).For(t => t.DefaultValues).To(m => m.DefaultValues);

                set.Bind(sliderback).For(t => t.SliderBackgroundColor).
                    To(m => m.BackgroundColor);
                set.Bind(sliderback).For(t => t.DisabledTrackColor).To(m => m.DisabledColor);
                set.Bind(sliderback).For(t => t.TrackColor).To(m => m.HighlightedColor);

                set.Bind(thumb.InnerCircle).For(t => t.EnabledColor).
                    To(m => m.ThumbColor);
                set.Bind(thumb.InnerCircle).For(t => t.DisabledColor).To(m => m.DisabledColor);

                set.Bind(this).For(t => t.IsEnabled).To(m => m.Enabled);

                set.Apply();
            });



        }
        void BindSoundEnhancer(Context context)
        {
            BindingContext = new MvxAndroidBindingContext(context, (IMvxLayoutInflaterHolder)context);

            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<HorizontalAnimSlider, AdvancedFeatureSliderViewModel>();
                set.Bind(this).For(t => t.Title).To(v => v.Title.Text);
                set.Bind(this).For(v => v.BindTestIdentifier()).To(v => v.Title.UITestID);
                set.Bind(this).For(t => t.Steps).To(v => v.Steps);
                // The preset array is bound only when step markers are shown; without it
                // SnapToNearest reports step fractions.
                if (showSteps)
                {
                    set.Bind(this).For(t => t.DefaultValues).To(v => v.AdvFeatureSlider.DefaultValues);
                }
                set.Bind(this).For(t => t.DefaultValueFloat).To(v => v.AdvFeatureSlider.DefaultValue);
                set.Bind(this).For(t => t.ActualValueFloat).To(v => v.AdvFeatureSlider.Value);
                set.Bind(this).For(t => t.OnSliderValueChanged).To(v => v.AdvFeatureSlider.SlideChanged);
                set.Apply();
            });
        }

        protected void setInternalValues(float val)
        {
            // Maps a 0..1 fraction to the thumb centre; with canvasWidth 400, canvasHeight 40 and
            // val 0.75 this gives 360 * 0.75 + 20 = 290, and the track value 270.
            float _thumbValue = (canvasWidth - canvasHeight) * val + canvasHeight / 2; //centered at mid of the thumb drawable
            float thumbSpeed = canvasHeight / 2;
            sliderback.setValue(_thumbValue - canvasHeight / 2);
            if (showSteps)
            {
                // Step markers are redrawn on every call, using the current steps count.
                sliderback.setStepMarkers(steps);
            }

            sliderback.setDefaultValue(defaultValue);
            thumb.position = new ThumbPosition(_thumbValue, thumbSpeed);           
        }
        /// <summary>
        /// Down and Move claim the gesture and stop a scrolling parent from stealing it; returning
        /// true sends the rest of the gesture to this view's OnTouchEvent instead of the children.
        /// Up hands control back to the parent.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {
                case MotionEventActions.Down:
                    {
                        Parent?.RequestDisallowInterceptTouchEvent(true);
                        return true;
                    }

                case MotionEventActions.Move:
                    {
                        Parent?.RequestDisallowInterceptTouchEvent(true);
                        SetChildrenDrawingCacheEnabled(true);
                        return true;
                    }

                case MotionEventActions.Up:
                    Parent?.RequestDisallowInterceptTouchEvent(false);
                    break;
            }
            return false;
        }
        public override bool OnTouchEvent(MotionEvent ev)
        {
            // While disabled, muted or without a thumb the gesture is still consumed but nothing
            // moves.
            if (mEnabled && showThumb && !mMuted)
            {
                var action = ev.Action;
                switch (action)
                {
                    case MotionEventActions.Down:
                        var point = ev.GetX();
                        var pointY = ev.GetY();

                        // Hit-tests the touch point against the thumb to decide between a drag and
                        // a tap.
                        thumb.position.setSelected(point, pointY);
                        thumb.SetSelected(thumb.position.isThumbSelected());
                      
                    
                        // A tap off the thumb takes the fraction from the distance to the track's
                        // right edge; track 20..380 and x 110 give 1 - 270/360 = 0.25. Math.Abs
                        // turns points left of the track positive, and anything above 0.98 becomes
                        // 1.
                        if (!thumb.position.isThumbSelected())
                        {
                            var distFromRight = sliderback.Right - (int)point;
                            var sliderWidth = sliderback.Right - sliderback.Left;
                            var modelValue = Math.Abs(1f - distFromRight / (float)sliderWidth);
                            modelValue = modelValue > 0.98f ? 1f : modelValue;
                            // The model is notified first, then the changing command gets the
                            // clamped value (GetUISliderValueFromX also moves thumb.position),
                            // then the thumb animates.
                            ValueToModel(modelValue);
                            var _value = GetUISliderValueFromX((int)point);
                            OnSliderValueChanging?.Execute(_value);
                            AnimateValue(modelValue);

                        }                        
                        break;
                    case MotionEventActions.Move:
                        var point2 = ev.GetX();
                        var point2Y = ev.GetY();

                        // Drags count only when they began on the thumb and the finger is strictly
                        // between the two end thumb centres; outside that range the thumb stays
                        // where it last was.
                        if (thumb.position.isThumbSelected() && point2 > canvasHeight / 2 && point2 < (canvasWidth - canvasHeight / 2))
                        {
                            thumb.position.MoveX(point2);
                            // Thumb and track follow the finger directly without animation; the
                            // changing command runs only if CanExecute allows it.
                            thumb.SetX((int)point2 - canvasHeight / 2);
                            sliderback.setValue((int)point2 - canvasHeight / 2);
                            var mvalue = GetUISliderValueFromX((int)point2);
                            mvalue = mvalue > 0.98 ? 1 : mvalue;
                            if (OnSliderValueChanging != null && OnSliderValueChanging.CanExecute(mvalue))
                            {
                                OnSliderValueChanging.Execute(mvalue);
                            }
                        }
                        break;

                    case MotionEventActions.Up:
                        {
                            // Release does nothing to the value unless the gesture started on the
                            // thumb.
                            if (thumb.position.isThumbSelected())
                            {
                                float finalPoint = ev.GetX();
                                if (snapToNearest && showSteps)
                                {
                                    SnapToNearest(finalPoint);
                                }
                                else
                                {
                                    // Clamped as in GetUISliderValueFromX, except the result is
                                    // not capped; any value above 0.98, including those over 1,
                                    // becomes exactly 1.
                                    if (finalPoint > sliderback.Right)
                                    {
                                        finalPoint = sliderback.Right + margin;
                                    }
                                    else if (finalPoint < sliderback.Left)
                                    {
                                        finalPoint = sliderback.Left;
                                    }
                                    var distFromRight = sliderback.Right - (int)finalPoint;
                                    var sliderWidth = sliderback.Right - sliderback.Left;
                                    var _val = Math.Abs(1f - distFromRight / (float)sliderWidth);
                                    thumb.position.setSelected(true);
                                    thumb.position.MoveX(finalPoint);
                                    _val = _val > 0.98f ? 1f : _val;
                                    ValueToModel(_val);
                                }
                            }
                            // Selection is always cleared on release, whether or not a value was
                            // reported.
                            thumb.position.setSelected(false);
                            thumb.SetSelected(false);
                        }
                        break;
                }
            }
            // Always true, so this view keeps receiving the gesture.
            return true;
        }

        /// <summary>
        /// Converts an x to a 0..1 fraction of the track and moves thumb.position there as a side
        /// effect. A point past the right edge becomes Right + margin, giving 1 + margin/width,
        /// which the cap reduces to 1.
        /// </summary>
        private float GetUISliderValueFromX(int x)
        {
            if (x > sliderback.Right)
            {
                x = (int)(sliderback.Right + margin);
            }
            else if (x < sliderback.Left)
            {
                x = sliderback.Left;
            }
            var distFromRight = sliderback.Right - x;
            var sliderWidth = sliderback.Right - sliderback.Left;
            var shift = Math.Abs(1f - distFromRight / (float)sliderWidth);
            thumb.position.setSelected(true);
            thumb.position.MoveX(x);
            shift = shift > 1f ? 1f : shift;
            return shift;
        }
        /// <summary>
        /// Step i has its thumb centre at (canvasWidth - canvasHeight) * i / (steps - 1) +
        /// canvasHeight / 2; the signed offset to the closest one is kept. With width 400, height
        /// 40 and 5 steps the centres are 20, 110, 200, 290, 380, so release at 240 gives offsets
        /// -220, -130, -40, 50, 140 and picks index 2 with offset -40.
        /// </summary>
        private void SnapToNearest(float x)
        {
            // With one step or none nothing moves and the model is not notified.
            if (steps > 1)
            {
                int indexOfNearest = 0;     // to get to index of DefaultValues array
                float distOfNearest = canvasHeight / 2 - x;     // since x is the center of the thumb. minus this value will give you the end of the thumb
                for (int i = 1; i < steps; i++)
                {
                    float newPosition2 = (canvasWidth - canvasHeight) * i / (float)(steps - 1) + canvasHeight / 2 - x;
                    var distance = newPosition2;
                    if (Math.Abs(distance) < Math.Abs(distOfNearest))
                    {
                        distOfNearest = distance;
                        indexOfNearest = i;
                    }
                }
                var newPosition = x + distOfNearest;
                sliderback.setValue((int)newPosition - canvasHeight / 2);
                // The thumb animates only when the release point lies between the end thumb
                // centres; otherwise only the track moves. Duration is 800/steps ms above two
                // steps (160 ms for five), else 500 ms, with a slight overshoot.
                if (x > canvasHeight / 2 && x < (canvasWidth - canvasHeight / 2))
                {
                    thumb.Animate().TranslationXBy(distOfNearest).SetDuration(steps > 2 ? 800 / steps : 500)
                        .SetInterpolator(new OvershootInterpolator(1f)).WithEndAction(new Java.Lang.Runnable(() => {
                            thumb.position.setSelected(true);
                            thumb.position.MoveX(newPosition);
                        }));
                }

                // Reports the preset at the chosen index when DefaultValues holds one per step;
                // otherwise the fraction of the chosen step is reported.
                ValueToModel(DefaultValues != null && DefaultValues.Length >= steps ? DefaultValues[indexOfNearest] : indexOfNearest / (float)(steps - 1));
            }
        }
        /// <summary>
        /// The final value reaches the model only if a command is bound and its CanExecute accepts
        /// the value.
        /// </summary>
        private void ValueToModel(float Value)
        {
            ICommand valueChanged = OnSliderValueChanged;
            if (valueChanged != null)
            {
                if (valueChanged.CanExecute(Value))
                {
                    valueChanged.Execute(Value);
                }
            }
        }

        /// <summary>
        /// Moves the thumb's left edge to (canvasWidth - canvasHeight) * val over 300 ms, then
        /// syncs thumb.position, the track fill and the default marker. Calls are ignored while
        /// isInAnimation is set, but the flag is only set once the width is known, so calls before
        /// measurement are not blocked.
        /// </summary>
        public void AnimateValue(float val)
        {
            if (!isInAnimation)
            {
                if (canvasWidth > 0)
                {
                    isInAnimation = true;
                }
                var duration = 300;
                float thumbx = (canvasWidth - canvasHeight) * val;
                thumb.Animate().X(thumbx).SetDuration(duration).WithEndAction(
                    new Java.Lang.Runnable(() => {
                        thumb.position.setSelected(true);
                        thumb.position.MoveX(thumbx + canvasHeight / 2);
                        sliderback.SetValue(thumbx,1);
                        sliderback.setDefaultValue(defaultValue);                        
                    })).Start();

                // Clears the guard 50 ms after the animation's nominal end; the Handler posts on
                // the calling thread's looper.
                new Handler().PostDelayed(()=> { isInAnimation = false; }, duration + 50);                
            }                              
        }

        /// <summary>
        /// Layout is skipped during an animation unless the track has no height yet, so a layout
        /// pass cannot snap the thumb back mid-animation.
        /// </summary>
        protected override void OnLayout(bool force, int left, int top, int right, int bottom)
        {
            if (!isInAnimation || sliderback.Height == 0)
            {
                setInternalValues(actualValueFloat);
                // The track sits between the two thumb centres and is vertically centred, three
                // SliderWidths tall as it measures itself, so its dots and markers fit.
                sliderback.Layout(canvasHeight / 2, (canvasHeight - 3 * (int)sliderback.SliderWidth) / 2, canvasWidth - canvasHeight / 2, (canvasHeight + 3 * (int)sliderback.SliderWidth) / 2);
                // The thumb is laid out only once its height is known, centred on
                // thumb.position.X.
                if (canvasHeight > 0)
                {
                    thumb.Layout((int)thumb.position.X - canvasHeight / 2, 0, (int)thumb.position.X + canvasHeight / 2, canvasHeight);
                    if (isFirstLayot)
                    {
                        AnimateValue(actualValueFloat);
                        isFirstLayot = false;
                    }
                    else
                    {
                        thumb.position.setSelected(true);
                        thumb.SetX((canvasWidth - canvasHeight) * actualValueFloat);
                    }
                }
            }
        }

        private void setThumbDefault(float value)
        {
            var position = (canvasWidth - canvasHeight) * value;
            thumb.position.setSelected(true);
            thumb.position.MoveX(position);
        }

        /// <summary>
        /// Width always comes from the spec size whatever its mode; height is the thumb's measured
        /// height when shown, otherwise the spec height.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            canvasWidth = MeasureSpec.GetSize(widthMeasureSpec);
            // Uses canvasHeight from before this pass, as it is only reassigned further down.
            SliderWidth = canvasWidth - canvasHeight;
            sliderback.Setwidth(canvasWidth - canvasHeight);

            if (showThumb)
            {
                thumb.Measure(MeasureSpec.MakeMeasureSpec(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpecMode.AtMost),
                    MeasureSpec.MakeMeasureSpec(MeasureSpec.GetSize(heightMeasureSpec), MeasureSpecMode.AtMost));
                canvasHeight = thumb.MeasuredHeight;
            }
            else
            {
                canvasHeight = MeasureSpec.GetSize(heightMeasureSpec);
            }

            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), canvasHeight);
        }

        #region BindigContext Cross Platform

        /// <summary>
        /// Assigned by BindVolume or BindSoundEnhancer; DataContext reads and writes go through it.
        /// </summary>
        public MvvmCross.Binding.BindingContext.IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clears all bindings on dispose so the view model no longer pushes values into
                // this view.
                BindingContext?.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting DataContext on the binding context is what triggers the bindings deferred with
        /// DelayBind.
        /// </summary>
        public virtual object DataContext
        {
            get
            {
                return BindingContext.DataContext;
            }
            set
            {
                BindingContext.DataContext = value;
            }
        }

        #endregion
    }
}
