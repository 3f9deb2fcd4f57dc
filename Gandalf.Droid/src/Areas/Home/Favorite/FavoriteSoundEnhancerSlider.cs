/*
 * Draws a stepped slider on a canvas and stacks its layers in this order: a default-value marker,
 * a row of small circles at evenly spaced step positions along the vertical center, a horizontal
 * progress bar filled up to the selected step, inner-colored circles for the steps after the
 * selection, and finally the selected step's circle. Steps, SelectedStep and DefaultValueFloat
 * come from a StepIndicator through deferred bindings, and OnDraw reads them on every draw. The
 * paints and the progress drawable are set up once in Initialize from light-theme colors. Step
 * spacing is computed the same way in CreateCirclesPath and DrawSoundEnhancerDefaultValue, so the
 * circles and the marker line up.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Gandalf.Droid.Shared.Graphics.Drawables;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform.Core;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    [Register("FavoriteSoundEnhancerSlider")]
    public class FavoriteSoundEnhancerSlider : FavoriteDetailsSlider
    {
        private int outerCircleRadius;
        public int Steps { get; set; }
        public int SelectedStep { get; set; }
        public float[] StepValues { get; set; }

        readonly Paint OuterPaintCircle = new Paint();
        readonly Paint InnerPaintCircle = new Paint();

        public FavoriteSoundEnhancerSlider(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteSoundEnhancerSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FavoriteSoundEnhancerSlider(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            outerCircleRadius = Context.GetPxValue(2);
            // The bar height is 5 dp converted to pixels for the current display. On a density of
            // 2.0 this gives 10 px, and OnDraw splits it around the vertical center.
            _horizontalProgressHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5f, Context.Resources.DisplayMetrics);

            Color outerColor = SharedThemeManager.LightTheme.Background.ToDroidColor();
            Color innerColor = SharedThemeManager.LightTheme.Element.ToDroidColor();
            // The arguments match the parameters by position. As a result, the theme's element
            // color goes to OuterPaintCircle and its background color goes to InnerPaintCircle.
            SetupCirclePaints(innerColor, outerColor);

            SetupBindings(Context);

            _horizontalProgress = new HorizontalProgressDrawable(Context)
            {
                BackgroundColor = SharedThemeManager.LightTheme.Background,
                BorderColor = SharedThemeManager.LightTheme.Element,
                ProgressColor = SharedThemeManager.LightTheme.Element
            };
        }

        private void SetupCirclePaints(Color outerCircleColor, Color innerCircleColor)
        {
            OuterPaintCircle.Color = outerCircleColor;
            OuterPaintCircle.SetStyle(Paint.Style.FillAndStroke);
            OuterPaintCircle.StrokeWidth = Context.GetPxValue(1);
            OuterPaintCircle.AntiAlias = true;

            InnerPaintCircle.Color = innerCircleColor;
            InnerPaintCircle.SetStyle(Paint.Style.Fill);
            InnerPaintCircle.AntiAlias = true;
        }

        private void SetupBindings(Context context)
        {
            // The context must implement IMvxLayoutInflaterHolder, otherwise this cast throws
            // InvalidCastException.
            BindingContext = new MvxAndroidBindingContext(context, (IMvxLayoutInflaterHolder)context);

            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<FavoriteSoundEnhancerSlider, StepIndicator>();

                set.Bind(this)
                    .For(t => t.DefaultValueFloat)
                    .To(m => m.DefaultStep);

                set.Bind(this)
                    .For(t => t.Steps)
                    .To(m => m.Steps);

                set.Bind(this)
                    .For(t => t.SelectedStep)
                    .To(m => m.SelectedStep);

                set.Apply();
            });
        }

        protected override void OnDraw(Canvas canvas)
        {
            // 1. Draw the default marker of the position
            DrawSoundEnhancerDefaultValue(canvas, DefaultValueFloat);

            // 2. Draw the path of the line and the default (all the circles)
            // On top of the line, we need to draw circles at each of the steps positions
            Path path;
            path = CreateCirclesPath(canvas, 0, Steps);
            // Because each step is drawn onto the same path, all the step circles go out in a
            // single DrawPath call with the outer paint.
            canvas.DrawPath(path, OuterPaintCircle);

            // 3. Draw the progress bar of the selected value
            var halfProgressHeight = _horizontalProgressHeight / 2;
            // The bar is centered on the canvas's vertical middle. For a canvas 40 px tall and a
            // 10 px bar, halfProgressHeight is 5, giving a top of 15 and a bottom of 25.
            int top = (canvas.Height / 2) - halfProgressHeight;
            int bottom = (canvas.Height / 2) + halfProgressHeight;

            _horizontalProgress.SetBounds(
                _defaultValueCornerRadius, top, canvas.Width - _defaultValueCornerRadius, bottom);
            // The double cast makes this a floating-point division. With 5 steps and SelectedStep
            // 2, the value is 2/4 = 0.5, not the integer result 0. With Steps of 1 the divisor is
            // zero, which yields NaN or infinity instead of throwing.
            _horizontalProgress.ProgressValue = (double)SelectedStep / (Steps - 1);
            _horizontalProgress.Draw(canvas);

            // 4. Draw the inner - filled circles over the steps in between the last position and the selected
            path = CreateCirclesPath(canvas, SelectedStep + 1, Steps);
            // This path covers the steps from SelectedStep + 1 through Steps. It is drawn after
            // the bar, so these circles sit on top of it in the inner color.
            canvas.DrawPath(path, InnerPaintCircle);

            // 5. Draw the selected circle
            path = CreateCirclesPath(canvas, SelectedStep, SelectedStep);
            // Passing the same start and end gives exactly one circle. It is drawn last so the
            // selected position stays visible above the bar and the other circles.
            canvas.DrawPath(path, OuterPaintCircle);
        }

        /// <summary>
        /// The spacing is (canvas width − (corner radius + line stroke)) / (Steps − 1). For a width
        /// of 410, a radius of 8, a stroke of 2 and 5 steps, that is 400 / 4 = 100. Step 0 then
        /// sits at 10, and steps 1 to 3 sit at 100, 200 and 300. If startStep is greater than
        /// endStep the loop does not run and the path is empty, and with the default endStep of 0
        /// only step 0 can be drawn.
        /// </summary>
        private Path CreateCirclesPath(Canvas canvas, int startStep, int endStep = 0)
        {
            Path path = new Path();

            float defaultValueHorizontalLineAvailableWidth =
                (canvas.Width - (_defaultValueCornerRadius + DefaultValuePaintLine.StrokeWidth)) / (Steps - 1);

            float minDefaultValue = _defaultValueCornerRadius + DefaultValuePaintLine.StrokeWidth;
            float xMarker = 0;
            for (var i = startStep; i <= endStep; i++)
            {
                if (i == 0)
                {
                    // The left border (first circle) is always lined up to the horizontal line
                    xMarker = minDefaultValue;
                }
                else
                {
                    // Every step after the first is placed at spacing × i, measured from x = 0
                    // without the offset that step 0 receives.
                    xMarker = defaultValueHorizontalLineAvailableWidth * i;
                }

                // The circles are centered at canvas.Height / 2, which is integer division, so an
                // odd height rounds the center down.
                path.AddCircle(xMarker, canvas.Height / 2, outerCircleRadius, Path.Direction.Cw);
            }

            return path;
        }

        private void DrawSoundEnhancerDefaultValue(Canvas canvas, float defaultValue)
        {
            float horizontalLineAvailableWidth =
                (canvas.Width - (_defaultValueCornerRadius + DefaultValuePaintLine.StrokeWidth)) / (Steps - 1);

            // The marker uses the same spacing as the circles, so a DefaultValueFloat of 2.5 with
            // a spacing of 100 places it at x = 250, midway between steps 2 and 3.
            float xMarker = horizontalLineAvailableWidth * defaultValue;

            float minDefaultValue = _defaultValueCornerRadius + DefaultValuePaintLine.StrokeWidth;

            // float.Epsilon is the smallest positive float, so this test is true only for a zero
            // or vanishingly small marker. In that case the position becomes the same left offset
            // used by step 0, for example 10. The variable is reused here to hold the x position
            // passed to DrawDefaultValue.
            if (System.Math.Abs(xMarker) < float.Epsilon)
                horizontalLineAvailableWidth = minDefaultValue + xMarker;
            else
                horizontalLineAvailableWidth = xMarker;

            DrawDefaultValue(
                canvas,
                0,
                Height,
                0,
                canvas.Height,
                horizontalLineAvailableWidth);
        }
    }
}
