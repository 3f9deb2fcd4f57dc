/*
 * A horizontal slider view with a draggable thumb over a two-layer track whose filled part follows
 * a value from 0 to 1. Touches and bound Value changes animate through ObjectAnimator, which calls
 * the exported setValue. setValue moves the thumb, sets the clip level of the fill and reports
 * changes while a pointer is down. Releasing the pointer raises SliderValueChanged and runs
 * OnSliderValueChanged. Color and step setters only flag a rebuild, which the next OnDraw performs
 * by replacing the background drawables and reapplying the current value.
 */
using System;
using System.Windows.Input;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.Droid.Shared.ViewControls.Thumb;
using Gandalf.Home;
using Java.Interop;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.SliderControl
{
    [Register("SliderControl")]
    public class SliderControl : FrameLayoutBase<SliderControl, SliderViewModel> {
        InteractiveThumb thumb;
        /// <summary>
        /// Id of the pointer driving the slider, or -1 when no touch is active; change
        /// notifications from setValue depend on this.
        /// </summary>
        int touchIndex = -1;
        /// <summary>
        /// Position actually shown, kept in 0..1; targetValue holds the last position chosen by
        /// touch, which the Value getter returns.
        /// </summary>
        float value;
        bool isDragging;
        float startX;
        ObjectAnimator current;
        /// <summary>
        /// Fill layer of the background; its level (0..10000) sets how much of the highlighted
        /// track shows, and it is replaced on each color rebuild.
        /// </summary>
        ClipDrawable progress;
        float[] defaultSteps;
        float defaultStep;

        internal Color backgroundColor = Color.White;
        internal Color backgroundEndColor = Color.White;
        internal Color highlightedColor = Color.White;
        internal Color highlightedEndColor = Color.White;
        internal Color thumbColor = Color.White;
        internal Color disabledColor = Color.DarkGray;
        internal Color strokeColor = Color.Transparent;
        internal Color shadowColor = Color.Black;

        bool shouldReapply;
        /// <summary>
        /// Stays false until the first Value change, so the first bound value is applied at once
        /// and later ones animate.
        /// </summary>
        bool animatingValue;
        float targetValue = 0f;

        public SliderControl(Context context) : base(context) {
            Initialize();
        }

        public SliderControl(Context context, IAttributeSet attrs) : base(context, attrs) {
            Initialize();
        }

        public SliderControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
            Initialize();
        }

        void Initialize() {
            // Starts from theme colors; PerformReapplyColors later swaps in the bound colors.
            Background = new LayerDrawable(new Drawable [] { 
                CreateDrawable(SharedThemeManager.DarkTheme.SliderTrack.ToDroidColor(1f)), 
                progress = new ClipDrawable(CreateDrawable(SharedThemeManager.DarkTheme.ElementContrast.ToDroidColor(1f)), GravityFlags.Left, ClipDrawableOrientation.Horizontal) });

            // Turning off child clipping lets the thumb draw past the control's bounds.
            SetClipChildren(false);
            SetClipToPadding(false);

            var lp1 = new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lp1.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;

            thumb = new InteractiveThumb(Context);
            AddView(thumb, lp1);

            Focusable = true;
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<SliderControl, SliderViewModel> set) {
            set.Bind(this).For(t => t.LineBackgroundColor).To(m => m.BackgroundColor);
            set.Bind(this).For(t => t.LineBackgroundEndColor).To(m => m.BackgroundEndColor);
            set.Bind(this).For(t => t.ThumbColor).To(m => m.ThumbColor);
            set.Bind(this).For(t => t.HighlightedColor).To(m => m.HighlightedColor);
            set.Bind(this).For(t => t.DisabledColor).To(m => m.DisabledColor);
            set.Bind(this).For(t => t.StrokeColor).To(m => m.StrokeColor);

            set.Bind(this).For(t => t.Value).To(m => m.Value);
            set.Bind (this).For (t => t.DefaultPositions).To (m => m.DefaultValues);
            set.Bind(this).For(t => t.Enabled).To(m => m.Enabled);
            set.Bind(this).For(t => t.OnSliderValueChanging).To(m => m.SlideChanging);
            set.Bind(this).For(t => t.OnSliderValueChanged).To(m => m.SlideChanged);
            set.Bind (this).For (t => t.DefaultValue).To (m => m.DefaultValue);
        }

        private SliderBackgroundDrawable CreateDrawable (Color color) {
            var drawable = new SliderBackgroundDrawable (Resources.DisplayMetrics.Density);
            drawable.ThumbSize = 60 * Resources.DisplayMetrics.Density;
            drawable.Color = color;
            // Step marks come from DefaultPositions; with none set, Steps is 0 and no default step
            // is chosen.
            drawable.Steps = defaultSteps != null ? defaultSteps.Length : 0;

            if (drawable.Steps > 0) {
                var index = 0;
                foreach (var pos in defaultSteps) {
                    // Picks the first position within 0.01 of DefaultValue, e.g. positions {0,
                    // 0.5, 1} with default 0.5 give DefaultStep 1; if none matches, DefaultStep is
                    // left unset.
                    if (Math.Abs (pos - defaultStep) < 0.01) {
                        drawable.DefaultStep = index;
                        break;
                    }
                    index++;
                }
            }
            return drawable;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // Keeps the measured width but derives the height from 30 density-independent pixels,
            // reusing the incoming height mode.
            SetMeasuredDimension(MeasuredWidth, MeasureSpec.MakeMeasureSpec((int)(30f * Resources.DisplayMetrics.Density), MeasureSpec.GetMode(heightMeasureSpec)));
        }

        /// <summary>
        /// Exported to Java so ObjectAnimator can read and write the "value" property through these
        /// getter and setter names.
        /// </summary>
        [ExportAttribute]
        public float getValue() { return value; }

        [ExportAttribute]
        public void setValue(float value) {
            value = Math.Min(Math.Max(value, 0f), 1f);

            this.value = value;

            // With width 500, thumb width 60 and value 0.5, the thumb moves to 0.5 * 440 = 220.
            thumb.TranslationX = this.value * (Width - thumb.Width);

            // The level uses the thumb center, so in that example (220 + 30) / 500 * 10000 = 5000,
            // half the track filled.
            progress.SetLevel((int)(10000f * (thumb.TranslationX + thumb.Width / 2) / Width));

            // Notifications fire only during a touch, including frames of the touch-down
            // animation, so bound value changes and color rebuilds stay silent.
            if (touchIndex != -1 && OnSliderValueChanging != null && OnSliderValueChanging.CanExecute(value))
            {
                OnSliderValueChanging.Execute(value);
            }
            if (touchIndex != -1 && SliderValueChanging != null) {
                SliderValueChanging(this, EventArgs.Empty);
            }
        }

        public float [] DefaultPositions {
            get { return defaultSteps; }
            set {
                defaultSteps = value;
                ReapplyColors ();
            }
        }

        public float DefaultValue {
            get { return defaultStep; }
            set {
                defaultStep = value;
                ReapplyColors ();
            }
        }

        public float Value {
            // Returns the last touch target, not the position shown while an animation runs.
            get { return targetValue; }
            set {
                // Compares against the shown value, so setting the current position again does
                // nothing.
                if (Math.Abs(value - this.value) > float.Epsilon) {
                    if (animatingValue) {
                        // Replaces current, so a later drag cancels this animation rather than an
                        // earlier one.
                        current = ObjectAnimator.OfFloat(this, "value", new float[1] { value });
                        current.SetDuration(200);
                        current.Start();
                    }
                    else {
                        setValue(value);
                    }
                    animatingValue = true;
                }
            }
        }

        /// <summary>
        /// Changing Enabled schedules a rebuild so the thumb switches between ThumbColor and
        /// DisabledColor.
        /// </summary>
        public override bool Enabled {
            get {
                return base.Enabled;
            }
            set {
                base.Enabled = value;

                ReapplyColors();
            }
        }

        public Color LineBackgroundColor {
            get { return backgroundColor; }
            set {
                if (backgroundColor != value) {
                    backgroundColor = value;
                    ReapplyColors ();
                }
            }
        }

        public Color LineBackgroundEndColor {
            get { return backgroundEndColor; }
            set {
                backgroundEndColor = value;
                ReapplyColors ();
            }
        }

        public Color HighlightedColor {
            get { return highlightedColor; }
            set {
                highlightedEndColor = highlightedColor = value;
                ReapplyColors ();
            }
        }

        public Color ThumbColor { 
            get { return thumbColor; }
            set {
                thumbColor = value;
                ReapplyColors ();
            }
        }

        public Color DisabledColor {
            get { return disabledColor; }
            set {
                disabledColor = value;
                ReapplyColors ();
            }
        }

        public Color StrokeColor {
            get { return strokeColor; }
            set {
                strokeColor = value;
                ReapplyColors ();
            }
        }

        public Color ShadowColor {
            get { return shadowColor; }
            set {
                shadowColor = value;
                ReapplyColors ();
            }
        }

        /// <summary>
        /// Only flags the rebuild and invalidates, so several setters called together lead to one
        /// rebuild on the next draw.
        /// </summary>
        void ReapplyColors ()
        {
            shouldReapply = true;
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (shouldReapply)
            {
                PerformReapplyColors();
            }
            base.OnDraw(canvas);
        }

        /// <summary>
        /// Both branches build the same track from LineBackgroundColor and HighlightedColor; only
        /// the thumb color depends on Enabled.
        /// </summary>
        void PerformReapplyColors()
        {
            if (Enabled)
            {
                thumb.ThumbColor = ThumbColor;
                Background = new LayerDrawable(
                    new Drawable[] {
                        CreateDrawable(LineBackgroundColor),
                        progress = new ClipDrawable(
                            CreateDrawable(HighlightedColor),
                        GravityFlags.Left, ClipDrawableOrientation.Horizontal)
                    }
                );
            }
            else
            {
                thumb.ThumbColor = DisabledColor;
                Background = new LayerDrawable( new Drawable [] {
                    CreateDrawable (LineBackgroundColor),
                    progress = new ClipDrawable(
                        CreateDrawable(HighlightedColor),
                    GravityFlags.Left, ClipDrawableOrientation.Horizontal)
                } );
            }

            shouldReapply = false;
            // The new ClipDrawable starts with no level, so reapplying the current value restores
            // the fill and the thumb position.
            setValue(getValue());
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // A disabled or partly transparent slider returns false and leaves the touch to other
            // views.
            if (Enabled && Alpha == 1f)
            {
                var hws = thumb.Width / 2;
                // Maps the touch so the thumb center follows the finger, e.g. width 500, thumb 60,
                // x 280 gives 250 / 440 ≈ 0.568, clamped to 0..1.
                var newValue = Math.Min(1, Math.Max(0, (e.GetX() - hws) / (Width - 2f * hws)));
                var newTargetValue = newValue;
                if (e.ActionMasked == MotionEventActions.Down || e.ActionMasked == MotionEventActions.PointerDown)
                {
                    // Only the first pointer is tracked; further pointers going down are ignored
                    // until it lifts.
                    if (touchIndex == -1)
                    {
                        touchIndex = e.GetPointerId(e.ActionIndex);
                        var diff = Math.Abs(value - newTargetValue);
                        startX = e.GetX();
                        targetValue = newTargetValue;
                        current = ObjectAnimator.OfFloat(this, "value", new float[1] { newValue });
                        // Duration scales with distance, so a jump across half the track takes 100
                        // ms and a full-width jump 200 ms.
                        current.SetDuration((long)(200 * diff));
                        current.Start();
                        thumb.Highlighted = true;
                        isDragging = false;
                    }
                }
                else if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.PointerUp || e.ActionMasked == MotionEventActions.Cancel)
                {
                    // Only the lift or cancel of the tracked pointer ends the touch; other
                    // pointers are ignored.
                    if (touchIndex == e.GetPointerId(e.ActionIndex))
                    {
                        touchIndex = -1;
                        thumb.Highlighted = false;

                        if (SliderValueChanged != null) {
                            SliderValueChanged(this, EventArgs.Empty);
                        }

                        // Reports targetValue, the last touched or dragged position, rather than
                        // an animated frame.
                        if (OnSliderValueChanged != null && OnSliderValueChanged.CanExecute(targetValue))
                        {
                            OnSliderValueChanged.Execute(targetValue);
                        }
                    }
                }
                else if (e.ActionMasked == MotionEventActions.Move && e.GetPointerId(e.ActionIndex) == touchIndex)
                {
                    if (!isDragging)
                    {
                        // Dragging starts only once the finger travels farther than the system
                        // touch slop from the press point, so a tap does not become a drag.
                        isDragging = Math.Abs(startX - e.GetX()) > ViewConfiguration.Get(Context).ScaledTouchSlop;
                    }
                    if (isDragging)
                    {
                        // Stops the touch-down animation so it cannot overwrite the position set
                        // by the drag.
                        current.Cancel();

                        setValue(newValue);

                        targetValue = newTargetValue;
                    }
                }

                // Returning true consumes every touch event while enabled, so the control keeps
                // receiving the gesture.
                return true;
            }
            return false;
        }

        protected override void OnLayout(bool changed,
                                         int left,
                                         int top,
                                         int right,
                                         int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            // Width may change with the layout, so the thumb offset is recomputed from the stored
            // value; the fill level is left as it was.
            thumb.TranslationX = this.value * (Width - thumb.Width);
        }

        /// <summary>
        /// Runs on every value change during a touch when CanExecute allows it.
        /// </summary>
        public ICommand OnSliderValueChanging { get; set; }

        /// <summary>
        /// Runs once when the tracked pointer lifts or the touch is cancelled.
        /// </summary>
        public ICommand OnSliderValueChanged {get;set;}

        public event EventHandler SliderValueChanging;

        public event EventHandler SliderValueChanged;
    }
}
