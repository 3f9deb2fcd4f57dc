/*
 * Concrete horizontal slider that binds its default and actual values to a SliderViewModel and
 * draws itself in three layers. OnDraw draws the default-value ring first, then the progress bar
 * across the vertical centre, then the current-value dot on top, so later layers cover earlier
 * ones. Its Initialize runs after the base one and replaces the progress drawable with a new one
 * of the same colours.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics.Drawables;
using Gandalf.Home;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using System.Linq.Expressions;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [global::Android.Runtime.Register("FavoriteHorizontalSlider")]
    public class FavoriteHorizontalSlider : FavoriteDetailsSlider
    {
        public FavoriteHorizontalSlider(Context context) : base(context)
        {
            Initialize(context);
        }

        public FavoriteHorizontalSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public FavoriteHorizontalSlider(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            _horizontalProgressHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, context.Resources.DisplayMetrics);
            _horizontalProgress = new HorizontalProgressDrawable(context);
            _horizontalProgress.BackgroundColor = SharedThemeManager.LightTheme.Background;
            _horizontalProgress.BorderColor = SharedThemeManager.LightTheme.Element;
            _horizontalProgress.ProgressColor = SharedThemeManager.LightTheme.Element;

            // The cast requires the hosting context, normally the activity, to implement
            // IMvxLayoutInflaterHolder; any other context throws InvalidCastException here.
            BindingContext = new MvxAndroidBindingContext(context, (global::MvvmCross.Binding.Droid.Views.IMvxLayoutInflaterHolder)context);
            // DelayBind postpones building the binding set until a DataContext arrives, since the
            // SliderViewModel is not known at construction.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteHorizontalSlider, SliderViewModel>();
                set.Bind(this).For(t => t.DefaultValueFloat).To(vm => vm.DefaultValue);
                // Binding Value to ActualValueFloat goes through its setter, so every model update
                // invalidates and redraws the slider.
                set.Bind(this).For(t => t.ActualValueFloat).To(vm => vm.Value);
                set.Apply();
            });
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The bar is centred vertically: with a 100px canvas and a 10px bar it spans 45 to 55.
            int startY = (canvas.Height / 2) - (_horizontalProgressHeight / 2);
            int endY = (canvas.Height / 2) + (_horizontalProgressHeight / 2);

            DrawDefaultValue(canvas, 0, Height, 0, canvas.Height);
            DrawHorizontalProgress(canvas, 0, startY, Width, endY);
            DrawCurrentValueCircle(canvas);
        }

        private void DrawCurrentValueCircle(Canvas canvas)
        {
            // Uses the same inset width as the default marker, so at equal values the dot sits
            // inside the ring.
            var x = (canvas.Width - _defaultValueCornerRadius / 2) * ActualValueFloat;
            canvas.DrawCircle(x, canvas.Height / 2, _currentValueCornerRadius, CurrentValuePaintLine);
        }
    }
}
