/*
 * Base Android view for favorite-detail sliders, holding two values, a default and an actual one,
 * that subclasses turn into x positions when they draw. Initialize sets up the paints, the pixel
 * sizes and a horizontal progress drawable. DrawHorizontalProgress and DrawDefaultValue are
 * protected helpers meant to be called from a subclass's OnDraw. Setting ActualValueFloat forces a
 * redraw, while DefaultValueFloat does not. The view owns an MvvmCross binding context:
 * DataContext forwards to BindingContext and Dispose clears its bindings, so both rely on a
 * subclass having assigned BindingContext first.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics.Drawables;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    public class FavoriteDetailsSlider : View, IMvxBindingContextOwner
    {
        protected Paint DefaultValuePaintLine = new Paint();
        protected Paint CurrentValuePaintLine = new Paint();
        private float actualValueFloat;

        public FavoriteDetailsSlider(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteDetailsSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FavoriteDetailsSlider(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // One dip is converted to pixels and truncated by the int cast, so at density 1.5 the
            // ring stroke is 1px.
            var currentValueLineWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, Context.Resources.DisplayMetrics);

            DefaultValuePaintLine.Color = SharedThemeManager.LightTheme.Element.ToDroidColor();
            DefaultValuePaintLine.SetStyle(Paint.Style.Stroke);
            DefaultValuePaintLine.AntiAlias = true;
            DefaultValuePaintLine.StrokeWidth = currentValueLineWidth;

            // Same colour as the default marker but with Fill instead of Stroke, so the current
            // value draws as a solid dot and the default value as an outlined ring.
            CurrentValuePaintLine.Color = DefaultValuePaintLine.Color;
            CurrentValuePaintLine.SetStyle(Paint.Style.Fill);
            CurrentValuePaintLine.AntiAlias = true;

            // Sizes are given in dip and turned into whole pixels once here; at density 2 the bar
            // height is 10px and the radii are 6px and 8px.
            _horizontalProgressHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, Context.Resources.DisplayMetrics);
            _currentValueCornerRadius = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 3, Context.Resources.DisplayMetrics);
            _defaultValueCornerRadius = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 4, Context.Resources.DisplayMetrics);
            _horizontalProgress = new HorizontalProgressDrawable(Context);
            _horizontalProgress.BackgroundColor = SharedThemeManager.LightTheme.Background;
            _horizontalProgress.BorderColor = SharedThemeManager.LightTheme.Element;
            _horizontalProgress.ProgressColor = SharedThemeManager.LightTheme.Element;
        }
        protected void DrawHorizontalProgress(Canvas canvas, int left, int top, int right, int bottom)
        {
            // The bar is inset on each side by half the default-marker radius, for example 4px
            // with an 8px radius.
            _horizontalProgress.SetBounds(left + _defaultValueCornerRadius / 2, top, right - _defaultValueCornerRadius / 2, bottom);
            // The drawable takes the actual value at draw time, so it follows the latest bound
            // value after each Invalidate.
            _horizontalProgress.ProgressValue = ActualValueFloat;
            _horizontalProgress.Draw(canvas);
        }

        protected void DrawDefaultValue(Canvas canvas, int startY, int endY, int progressTop, int progressBottom, float? x = null)
        {
            // Both this marker and the current-value dot treat the value as a fraction of this
            // width: with a 400px canvas and an 8px radius the width is 396, and a value of 0.5
            // puts x at 198.
            var drawableWidth = canvas.Width - _defaultValueCornerRadius / 2;
            // A caller-supplied x overrides the computed position.
            if (!x.HasValue)
            {
                x = drawableWidth * DefaultValueFloat;
            }
            // y is half the span and is not offset by startY, so passing 0 and Height centres the
            // marker vertically.
            var y = (endY - startY) / 2;

            canvas.DrawCircle(x.Value, y, _defaultValueCornerRadius, DefaultValuePaintLine);
        }

        public float DefaultValueFloat { get; set; }
        public float ActualValueFloat
        {
            get
            {
                return actualValueFloat;
            }
            set
            {
                actualValueFloat = value;
                // Invalidate schedules OnDraw, so a bound value change repaints the slider.
                Invalidate();
            }
        }
        protected float _currentValueCornerRadius;
        protected HorizontalProgressDrawable _horizontalProgress;
        protected int _horizontalProgressHeight;
        protected int _defaultValueCornerRadius;

        public IMvxBindingContext BindingContext { get; set; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the bindings here detaches the view model when the view is disposed.
                BindingContext.ClearAllBindings();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The attribute marks DataContext for MvvmCross to reset to null when the bindings are
        /// torn down.
        /// </summary>
        [MvvmCross.Binding.Attributes.MvxSetToNullAfterBinding]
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
    }
}
