/*
 * Draws a rounded, outlined Android button whose colours, backdrop image, icon, click handler and
 * enabled state come from MvvmCross bindings to a TSGButtonViewModel. Setting a colour or the
 * backdrop marks the state-dependent background as stale, and the next OnDraw rebuilds it before
 * any drawing. The icon is drawn over the text on every frame, tinted to match the enabled and
 * selected state. Height is fixed at 36dp, and the binding context's DataContext is stashed on
 * detach and restored on reattach.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Support.V4.Graphics;
using Android.Util;
using Android.Widget;

using Android.Views;
using Gandalf.Droid.Cross.Bindings;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    public class TSGButton : Button, IMvxBindingContextOwner
    {
        /// <summary>
        /// Starting colours from the dark theme, used until bindings supply NormalColor and
        /// DisabledColor; both feed every shape built in RebuildBackgroundIfNeeded.
        /// </summary>
        Color normalColor = SharedThemeManager.DarkTheme.BrandAlternate.ToDroidColor();
        Color disabledColor = SharedThemeManager.DarkTheme.DividerSubtle.ToDroidColor();
        /// <summary>
        /// Holds the DataContext between OnDetachedFromWindow and OnAttachedToWindow, while the
        /// live DataContext is null.
        /// </summary>
        object _cachedDataContext;
        /// <summary>
        /// Dirty flag set by the colour and backdrop setters and cleared at the start of a rebuild,
        /// so several setter calls in a row cause a single rebuild.
        /// </summary>
        bool _rebuildBackground;
        string backgroundImageString;
        string iconName;
        /// <summary>
        /// Kept as a field so OnTouchEvent can move its hotspot; replaced on every background
        /// rebuild.
        /// </summary>
        RippleDrawable ripple;

        public TSGButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Initialize();

        public TSGButton(Context context) : base(context) => Initialize();

        public TSGButton(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize();

        public TSGButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Initialize();

        public TSGButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => Initialize();

        /// <summary>
        /// All five constructors run this, so every instance gets the same text styling, a first
        /// background and its bindings.
        /// </summary>
        void Initialize()
        {
            this.CreateBindingContext();
            SetMaxLines(3);
            SetAllCaps(false);
            SetTextColor(SharedThemeManager.DarkTheme.ElementContrast.ToDroidColor());
            Typeface = TypefaceHelper.GetTypeface(SharedThemeManager.DarkTheme.FontStyles.IconLabelActive);
            Gravity = GravityFlags.Center;
            _rebuildBackground = true;
            // Builds the background at once so that ripple is non-null before any touch event
            // reaches OnTouchEvent.
            RebuildBackgroundIfNeeded();
            SetupBindings(); // bindings will not work if this is called in OnAttachedToWindow()
        }

        protected virtual void SetupBindings()
        {
            // Each binding maps a view model property onto the matching property of this button,
            // so view model changes reach the setters below.
            var set = this.CreateBindingSet<TSGButton, TSGButtonViewModel>();
            set.Bind().For(v => v.BindTestIdentifier()).To(mn => mn.Title.UITestID);
            set.Bind().For(mn => mn.NormalColor).To(mn => mn.NormalColor);
            set.Bind().For(mn => mn.DisabledColor).To(mn => mn.DisabledColor);
            set.Bind().For(mn => mn.Selected).To(mn => mn.Selected);
            set.Bind().For(mn => mn.BackdropImage).To(mn => mn.BackgroundImage);
            set.Bind().For(mn => mn.IconName).To(mn => mn.IconName);
            // Binds the Click event by name to the view model's Click, so taps run the view
            // model's handler.
            set.Bind().For(nameof(Click)).To(mn => mn.Click);
            set.Bind().For(mn => mn.Enabled).To(mn => mn.Enabled);
            set.Apply();
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Background setup is done in OnDraw() because the radius of the
            // edges of the button depends on the size of the button and
            // therefore is not known at bind time.
            if (DataContext != null)
            {
                // When the background is stale, this frame draws nothing: the background is
                // rebuilt, a redraw is requested, and the next OnDraw draws normally.
                if (_rebuildBackground)
                {
                    RebuildBackgroundIfNeeded();
                    Invalidate();
                    return;
                }

                base.OnDraw(canvas);
                // The icon is drawn after the base text and background so it sits on top of them.
                RedrawIcon(canvas);

            }
        }

        void RedrawIcon(Canvas canvas)
        {
            if (IconName == null || canvas == null)
            {
                return;
            }

            // Enabled and selected gives the contrast colour, enabled and not selected gives
            // NormalColor, and disabled gives DisabledColor.
            var color = Enabled ? Selected ? SharedThemeManager.DarkTheme.ElementContrast.ToDroidColor() 
                                       : NormalColor
                                 : DisabledColor;
            // Color is a value type, so this changes only the local tint: fully opaque when
            // enabled, about 40% opacity (100/255) when disabled.
            color.A = (byte)(Enabled ? 255 : 100);


            // The icon fills 80% of each side and is centred. For example, a 300×90 px button
            // gives a 240×72 icon offset by 30 and 9 px.
            var w = Width * 80 / 100;
            var h = Height * 80 / 100;

            // Save and Restore keep the translation from leaking into later drawing on the same
            // canvas.
            canvas.Save();
            canvas.Translate((Width - w) / 2f, (Height - h) / 2f);

            var resourceId = DrawableHelper.GetDrawableId(IconName);
            var wrapped = ContextCompat.GetDrawable(Context, resourceId);
            wrapped.SetColorFilter(color, PorterDuff.Mode.SrcAtop);
            wrapped.SetBounds(0, 0, w, h);
            wrapped.Draw(canvas);
            canvas.Restore();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Moves the ripple's origin to the touch point; the event is still handled by the base
            // Button.
            ripple.SetHotspot(e.GetX(), e.GetY());
            return base.OnTouchEvent(e);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The button can be any width but is 36dp high
            base.OnMeasure(widthMeasureSpec, MeasureSpec.MakeMeasureSpec(Context.GetPxValue(36), MeasureSpec.GetMode(heightMeasureSpec)));
            // Keeps the parent's width but forces the height to 36dp in the parent's measure mode,
            // matching the spec passed to base.OnMeasure.
            SetMeasuredDimension(MeasuredWidthAndState, MeasureSpec.MakeMeasureSpec(Context.GetPxValue(36), MeasureSpec.GetMode(heightMeasureSpec)));
        }

        /// <summary>
        /// If the background needs to be rebuilt, build it.
        /// </summary>
        void RebuildBackgroundIfNeeded()
        {
            if (!_rebuildBackground) return;

            // Density turns dp into pixels. At density 2.5 the corner radius is 10 px and the
            // stroke is 2.5 px, so 4dp and 1dp respectively.
            float density = Context.Resources.DisplayMetrics.Density;
            // Cleared before building, so a setter that runs during the rebuild marks the
            // background stale again instead of being lost.
            _rebuildBackground = false;

            //set the corner radius
            float cornerRadius = 4 * density;
            // The first matching state wins: checked gives the contrast colour, enabled gives
            // normalColor, and anything else gives the theme's Element colour. This replaces the
            // text colour set in Initialize.
            SetTextColor(new ColorStateList(
                new int[][] { new int[] { Android.Resource.Attribute.StateChecked },
                              new int[] { Android.Resource.Attribute.StateEnabled },
                              new int[] { } },
                new int[] { SharedThemeManager.DarkTheme.ElementContrast.ToDroidIntColor(),
                            normalColor.ToArgb(),
                            SharedThemeManager.DarkTheme.Element.ToDroidIntColor()}));


            // Eight radii are one x,y pair per corner; the null inset arguments give a solid
            // rounded rectangle with no hole.
            var roundRectShape = new RoundRectShape(new float[] { cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius, cornerRadius,
                                cornerRadius, cornerRadius }, null, null);
            float strokeWidth = density;
            var foregroundDrawable = new ShapeDrawable(roundRectShape);
            foregroundDrawable.Paint.Color = normalColor;
            foregroundDrawable.Paint.AntiAlias = true;
            foregroundDrawable.Paint.SetStyle(Paint.Style.Stroke);
            foregroundDrawable.Paint.StrokeWidth = strokeWidth;

            var disabledDrawable = new ShapeDrawable(roundRectShape);
            disabledDrawable.Paint.Color = disabledColor;
            disabledDrawable.Paint.AntiAlias = true;
            disabledDrawable.Paint.SetStyle(Paint.Style.Stroke);
            disabledDrawable.Paint.StrokeWidth = strokeWidth;

            // Alpha 80 of 255 makes the pressed fill about 31% opaque under the full-strength
            // outline layered above it.
            int alphaValue = 80;
            var solidDrawable = new ShapeDrawable(roundRectShape);
            solidDrawable.Paint.Color = normalColor;
            solidDrawable.Paint.AntiAlias = true;
            solidDrawable.Paint.SetStyle(Paint.Style.FillAndStroke);
            solidDrawable.Paint.StrokeWidth = strokeWidth;
            solidDrawable.Alpha = alphaValue;
            var pressedDrawable = new LayerDrawable(new Drawable[] { solidDrawable, foregroundDrawable });

            var rippleFillDrawable = new ShapeDrawable(roundRectShape);
            rippleFillDrawable.Paint.Color = normalColor;
            rippleFillDrawable.Paint.AntiAlias = true;
            rippleFillDrawable.Paint.SetStyle(Paint.Style.FillAndStroke);
            rippleFillDrawable.Paint.StrokeWidth = strokeWidth;

            var rippleMaskDrawable = new ShapeDrawable(roundRectShape);
            rippleMaskDrawable.Paint.Color = normalColor;
            rippleMaskDrawable.Paint.AntiAlias = true;
            rippleMaskDrawable.Paint.SetStyle(Paint.Style.Fill);
            rippleMaskDrawable.Paint.StrokeWidth = strokeWidth;

            Color lColor = normalColor;
            // Ripple colour keeps the hue and saturation of normalColor but doubles its
            // brightness, capped at 1. For example, brightness 0.3 becomes 0.6, and 0.7 is capped
            // at 1, which gives white.
            var sl = new ColorStateList(new int[][] { new int[0] },
                new int[] { ColorUtils.HSLToColor(new float[] { lColor.GetHue(), lColor.GetSaturation(), Math.Min(1f, 2 * lColor.GetBrightness()) }) });
            // The mask limits the ripple to the rounded rectangle, and the fill is the content
            // shown under it.
            ripple = new RippleDrawable(sl, rippleMaskDrawable, rippleFillDrawable);

            var disabledShapeDrawable = new ShapeDrawable(roundRectShape);
            disabledShapeDrawable.Paint.Color = disabledColor;
            disabledShapeDrawable.Paint.AntiAlias = true;
            disabledShapeDrawable.Paint.SetStyle(Paint.Style.FillAndStroke);
            disabledShapeDrawable.Paint.StrokeWidth = strokeWidth;

            // StateListDrawable uses the first entry whose states all match, so order matters.
            // Checked and enabled shows the ripple, checked alone shows a filled disabled shape,
            // enabled and pressed shows the tinted fill, enabled shows the outline, and everything
            // else shows the disabled outline.
            var result = new StateListDrawable();
            result.AddState(new int[] { Android.Resource.Attribute.StateChecked, Android.Resource.Attribute.StateEnabled }, ripple);
            result.AddState(new int[] { Android.Resource.Attribute.StateChecked }, disabledShapeDrawable);
            result.AddState(new int[] { Android.Resource.Attribute.StateEnabled, Android.Resource.Attribute.StatePressed }, pressedDrawable);
            result.AddState(new int[] { Android.Resource.Attribute.StateEnabled }, foregroundDrawable);
            result.AddState(new int[0], disabledDrawable);

            // An optional backdrop is layered above the state drawable at alpha 40 of 255, so the
            // outline and fill show through it.
            if (!string.IsNullOrWhiteSpace(backgroundImageString))
            {
                var resourceId = DrawableHelper.GetDrawableId(backgroundImageString);
                var backgroundImage = new BitmapDrawable(Context.Resources, BitmapFactory.DecodeResource(Context.Resources, resourceId))
                {
                    Alpha = 40
                };

                Background = new LayerDrawable(new Drawable[] { result, backgroundImage });
            }
            else
            {
                Background = result;
            }
        }

        /// <summary>
        /// Only a real change marks the background stale and requests a redraw; the rebuild happens
        /// in the next OnDraw.
        /// </summary>
        public Color NormalColor
        {
            get { return normalColor; }
            set 
            {
                if (normalColor != value)
                {
                    normalColor = value;
                    _rebuildBackground = true;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Changing the backdrop resource name forces a background rebuild, because the image is
        /// part of the layered background.
        /// </summary>
        public string BackdropImage
        {
            get
            {
                return backgroundImageString;
            }

            set
            {
                if (backgroundImageString != value)
                {
                    backgroundImageString = value;
                    _rebuildBackground = true;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Needs only a redraw, not a rebuild, because RedrawIcon looks up and tints the icon on
        /// every draw.
        /// </summary>
        public string IconName
        {
            get
            {
                return iconName;
            }

            set
            {
                if (iconName == value)
                {
                    return;
                }
                iconName = value;
                Invalidate();
            }
        }

        public Color DisabledColor
        {
            get { return disabledColor; }
            set
            {
                if (disabledColor != value)
                {
                    disabledColor = value;
                    _rebuildBackground = true;
                    Invalidate();
                }
            }
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }

        #region MvxBindingContextOwner
        public IMvxBindingContext BindingContext { get; set; }

        /// <summary>
        /// Clears bindings only when disposing managed state, so view model changes stop reaching
        /// this view before the base releases it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                BindingContext.ClearAllBindings();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Stored on the binding context, so assigning it retargets every binding set up in
        /// SetupBindings.
        /// </summary>
        public virtual object DataContext
        {
            get { return BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        /// <summary>
        /// Attaches to window. This occurs when resuming a view, e.g., upon a swipe.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // The cached context is restored only if nothing assigned a new DataContext while the
            // view was detached.
            if (_cachedDataContext != null && DataContext == null)
            {
                DataContext = _cachedDataContext;
            }
        }

        /// <summary>
        /// Detaching from window. This happens when swiping away and we lose the views of this type,
        /// but we want to be able to port across the DataContext.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            // Caching must happen before clearing, because setting DataContext to null drops the
            // live value. While detached, OnDraw skips drawing entirely.
            _cachedDataContext = DataContext;
            DataContext = null;
            base.OnDetachedFromWindow();
        }

        #endregion
    }
}
