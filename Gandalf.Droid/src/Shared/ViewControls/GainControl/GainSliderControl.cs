/*
 * A vertical slider whose value runs from 0 at the top to 1 at the bottom and is drawn by
 * offsetting a centred InteractiveThumb along Y. Bound value changes go through Value: the first
 * one is applied at once, and later ones are animated over 200 ms with an ObjectAnimator that
 * drives the exported setValue. Touch input captures a single pointer. On press, the thumb
 * animates toward the touched position. Once the pointer moves past the touch slop, animation is
 * dropped and values are applied directly. On release, OnSliderValueChanged runs with the final
 * target. setValue reports every step to a parent that implements IGainSliderImplicitHost and runs
 * OnSliderValueChanging only while a pointer is captured.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Shared.ViewControls.Thumb;
using Gandalf.Home;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core;
using Java.Interop;
using Java.Lang;

namespace Gandalf.Droid.Shared.ViewControls.GainControl
{
    public class GainSliderControl : FrameLayoutBase<GainSliderControl, SliderViewModel>
    {
        float value;
        /// <summary>
        /// Pointer id of the captured touch; -1 means no pointer is captured.
        /// </summary>
        int touchIndex = -1;
        InteractiveThumb thumb;
        ObjectAnimator current;
        bool isDragging;
        float startY;
        /// <summary>
        /// False until the first Value assignment, which makes the initial bound value jump into
        /// place instead of animating.
        /// </summary>
        bool animatingValue;
        /// <summary>
        /// Starts outside the 0 to 1 range so the first bound Value always differs and is applied.
        /// </summary>
        float targetValue = -2;

        public ICommand OnSliderValueChanging { get; set; }

        public ICommand OnSliderValueChanged { get; set; }

        public GainSliderControl(Context context) : base(context)
        {
            Initialize();
        }

        public GainSliderControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public GainSliderControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        void Initialize()
        {
            SetClipChildren(false);
            Focusable = true;

            // Centred by gravity; setValue and OnLayout move it only through TranslationY relative
            // to that centre.
            thumb = new InteractiveThumb(Context);
            var layoutParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            layoutParams.Gravity = GravityFlags.Center;
            Focusable = true;
            AddView(thumb, layoutParams);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<GainSliderControl, SliderViewModel> set)
        {
            set.Bind(this).For(t => t.Value).To(vm => vm.Value);
            set.Bind(this).For(t => t.Enabled).To(vm => vm.Enabled);
            set.Bind(thumb).For(t => t.Enabled).To(v => v.Enabled);
            set.Bind(thumb).For(t => t.ThumbColor).To(v => v.ThumbColor);

            set.Bind(this).For(t => t.OnSliderValueChanged).To(m => m.SlideChanged);
            set.Bind(this).For(t => t.OnSliderValueChanging).To(m => m.SlideChanging);
        }

        /// <summary>
        /// Exported to Java so ObjectAnimator's "value" property can reach this getter and setter
        /// by name.
        /// </summary>
        [Export]
        public float getValue()
        {
            return value;
        }

        [Export]
        public void setValue(float value)
        {
            this.value = value;

            // Maps 0..1 to -1..1 around the centre: with Height 300 and a 60 px thumb, value 0
            // gives -120 (thumb at the top), 0.5 gives 0 and 1 gives +120.
            var t = this.value * 2 - 1;
            thumb.TranslationY = t * (Height - thumb.Height) / 2;

            // report the slider movement to the parent "host" if one exists.  it is optional 
            // because of backwards compatibility with older people using this control
            if (Parent is IGainSliderImplicitHost host)
            {
                // Runs on every animation frame and drag step, not just on release.
                host.SliderValueChanged(this, this, value);
            }

            // Intermediate values reach the view model only while a finger is down; programmatic
            // and bound changes skip this command.
            if ((touchIndex != -1) && (OnSliderValueChanging != null) && OnSliderValueChanging.CanExecute(value))
            {
                OnSliderValueChanging.Execute(value);
            }
        }

        public float Value
        {
            // Returns the target, not the currently displayed, possibly mid-animation value.
            get => targetValue;
            set
            {
                if (System.Math.Abs(value - targetValue) > float.Epsilon)
                {
                    targetValue = value;

                    // update the value
                    if (animatingValue)
                    {
                        // Any running animation is replaced so the thumb heads for the newest
                        // target from wherever it currently is.
                        current?.Cancel();
                        current = ObjectAnimator.OfFloat(this, "value", value);
                        current.SetDuration(200);
                        current.Start();
                    }
                    else
                    {
                        setValue(value);
                    }

                    // Set after the first change so every later assignment animates.
                    animatingValue = true;
                }
            }
        }

        /// <summary>
        /// Touch y maps to a value by removing half a thumb at each end and clamping: with Height
        /// 300 and a 60 px thumb, y 30 gives 0, y 150 gives 0.5 and y 270 gives 1.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!Enabled)
            {
                // Returning false leaves the touch unconsumed while disabled.
                return false;
            }

            // get the click area
            var clickArea = thumb.Height / 2;

            // get the value
            var newValue = System.Math.Min(1, System.Math.Max(0, (e.GetY() - clickArea) / (Height - 2 * clickArea)));

            if ((e.ActionMasked == MotionEventActions.Down) || (e.ActionMasked == MotionEventActions.PointerDown))
            {
                // capture the touch index if we don't already have one
                if (touchIndex == -1)
                {
                    // Later pointers that go down while one is captured are ignored.
                    touchIndex = e.GetPointerId(e.ActionIndex);

                    // record the start
                    startY = e.GetY();

                    // start the animation
                    float diff = System.Math.Abs(value - newValue);
                    targetValue = newValue;
                    current = ObjectAnimator.OfFloat(this, "value", newValue);
                    // Duration scales with distance: a jump of 0.5 takes 100 ms and a full jump
                    // takes 200 ms.
                    current.SetDuration((long)(diff * 200));
                    current.Start();

                    // indicate to the host that we're now touching / changing this slider
                    if (Parent is IGainSliderImplicitHost host)
                    {
                        host.SliderValueChangeBegin(this, this);
                    }

                    // set the color to be highlighted right away; the animations will get there later
                    thumb.Highlighted = true;
                }
            }
            else if ((e.ActionMasked == MotionEventActions.Up) || (e.ActionMasked == MotionEventActions.PointerUp) || (e.ActionMasked == MotionEventActions.Cancel))
            {
                // is this touch index being released?
                if (touchIndex == e.GetPointerId(e.ActionIndex))
                {
                    // Only the captured pointer's release or a cancel ends the adjustment; other
                    // pointers lifting are ignored.
                    touchIndex = -1;
                    isDragging = false;

                    // revert the image from the higlighted one
                    thumb.Highlighted = false;

                    // indicate to the parent "host" that we're no longer touching / changing this slider
                    if (Parent is IGainSliderImplicitHost host)
                    {
                        host.SliderValueChangeEnd(this, this);
                    }

                    // invoke the command if one exists
                    if (OnSliderValueChanged != null && OnSliderValueChanged.CanExecute(targetValue))
                    {
                        // Executes with the final target rather than the displayed value, so an
                        // unfinished tap animation still commits its destination.
                        OnSliderValueChanged.Execute(targetValue);
                    }
                }
            }
            else if ((e.ActionMasked == MotionEventActions.Move) && (touchIndex == e.GetPointerId(e.ActionIndex)))
            {
                // check to see if we're dragging
                if (!isDragging)
                {
                    // Dragging starts only once the vertical distance from the press point exceeds
                    // the system touch slop; smaller moves leave the press animation running.
                    isDragging = System.Math.Abs(startY - e.GetY()) > ViewConfiguration.Get(Context).ScaledTouchSlop;
                }

                if (isDragging)
                {
                    // if we're dragging cancel any animations and just apply
                    // the values directly

                    // cancel the animation
                    current?.Cancel();
                    // Clearing the animator stops it from overwriting the values that the drag
                    // applies directly.
                    current = null;

                    // Keeps the Value getter and the release command in step with the finger.
                    targetValue = newValue;

                    // set the value directly
                    setValue(newValue);
                }
            }

            // Every event is consumed while enabled, so later move and up events keep coming to
            // this view.
            return true;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            // refresh the position of the thumb
            var t = this.value * 2 - 1;
            // Height may change on layout, so the thumb offset is recomputed with the same mapping
            // as setValue.
            thumb.TranslationY = t * (Height - thumb.Height) / 2;
        }
    }
}
