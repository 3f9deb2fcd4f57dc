/*
 * Draws a fixed-size vertical gain indicator: a rounded outline track, a fill running from the
 * vertical centre toward the current level, and a small dot at that level. Construction converts
 * sizes to pixels, sets up the two paints and binds StrokeColor and Level to a SliderViewModel.
 * OnDraw reads both properties on every pass to place and colour each shape, with Level 0.5 at the
 * centre.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Gandalf.Droid.Shared.ViewControls.Base;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Home.Favorite
{
    public class FavoriteGainSlider : ViewBase
    {
        Color _strokeColor;
        float _level;
        int _borderWidth;
        int _cornerRadius;

        /// <summary>
        /// Both paints are reused across draws, and OnDraw overwrites their colours each pass, so
        /// the colours set in Initialize hold only until the first draw.
        /// </summary>
        private readonly Paint PaintProgress = new Paint();
        private readonly Paint PaintBorder = new Paint();

        public FavoriteGainSlider(Context context) : base(context)
        {
            Initialize();
        }

        public FavoriteGainSlider(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FavoriteGainSlider(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Sizes are converted from dp to pixels once, and the int cast truncates: at density
            // 1.5 the 1 dp border becomes 1 px and the 12 dp radius 18 px.
            _borderWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 1, Context.Resources.DisplayMetrics);
            _cornerRadius = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 12, Context.Resources.DisplayMetrics);

            PaintBorder.AntiAlias = true;
            PaintBorder.SetStyle(Paint.Style.Stroke);
            PaintBorder.StrokeWidth = _borderWidth;
            PaintBorder.Color = Color.Black;

            PaintProgress.AntiAlias = true;
            PaintProgress.SetStyle(Paint.Style.Fill);
            PaintProgress.Color = Color.White;

            SetupBindings();
        }

        private void SetupBindings()
        {
            var set = this.CreateBindingSet<FavoriteGainSlider, Gandalf.Home.SliderViewModel>();

            set.Bind()
                .For(v => v.StrokeColor)
                .To(m => m.StrokeColor);

            set.Bind()
                .For(v => v.Level)
                .To(m => m.Value);

            set.Apply();
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Both measure specs are ignored, so the view always reports 10 by 80 dp whatever its
            // parent offers.
            SetMeasuredDimension((int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Context.Resources.DisplayMetrics), (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 80, Context.Resources.DisplayMetrics));
        }

        protected override void OnDraw(Canvas canvas)
        {
            canvas.Save();
            int GRABBER_SIZE = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, Context.Resources.DisplayMetrics);
            int GRABBER_STROKE = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 3, Context.Resources.DisplayMetrics);

            // Reset to Stroke because the dot step below leaves PaintBorder in Fill, which would
            // otherwise fill the whole track on the next draw.
            PaintBorder.SetStyle(Paint.Style.Stroke);
            // Level 0..1 maps to -1..1 and then to half the usable range. At density 1 and height
            // 80, Range = 80 - (2 + 6) = 72, so Level 0.75 gives TargetHeight 18 px and Level 0.25
            // gives -18.
            float LevelNormalized = 2 * Level - 1;
            int Range = Height - (_borderWidth * 2 + GRABBER_STROKE * 2);
            float TargetHeight = (LevelNormalized * Range) / 2;
            int CentreY = (Bottom - Top) / 2;
            int CentreX = (Right - Left) / 2;
            // With width 10 px and a 5 px grabber, integer division gives left 5 - 2 + 1 = 4 and
            // right 5 + 2 - 1 = 6. The track then spans y 4 to 76.
            int left = Width / 2 - GRABBER_SIZE / 2 + _borderWidth;
            int right = Width / 2 + GRABBER_SIZE / 2 - _borderWidth;
            RectF rectMover = new RectF(
                left,
                (Height - Range) / 2,
                right,
                (Height - Range) / 2 + Range);

            // At Level 0.5 TargetHeight is zero, so no fill is drawn.
            if (Math.Abs(TargetHeight) > float.Epsilon)
            {
                // Taking the smaller edge keeps the rectangle ordered. TargetHeight 18 gives top
                // 40 and bottom 58, and -18 gives top 22 and bottom 40.
                float top = CentreY + Math.Min(0, TargetHeight);
                float bottom = Math.Abs(TargetHeight) + top;
                RectF rectActiveArea = new RectF(left, top, right, bottom);
                PaintProgress.Color = StrokeColor;
                canvas.DrawRoundRect(rectActiveArea, 0, 0, PaintProgress);

            }

            Path path = new Path();
            path.AddRoundRect(rectMover, _cornerRadius, _cornerRadius, Path.Direction.Cw);
            PaintBorder.Color = StrokeColor;
            canvas.DrawPath(path, PaintBorder);

            // The dot sits at the far end of the fill, using the 3 dp stroke as its radius; Level
            // outside 0..1 is not clamped and moves it past the track.
            float grabberCenterY = CentreY + TargetHeight;
            PaintBorder.SetStyle(Paint.Style.Fill);
            canvas.DrawCircle(CentreX, grabberCenterY, GRABBER_STROKE, PaintBorder);

            canvas.Restore();
        }

        public float Level
        {
            get
            {
                return _level;
            }

            set
            {
                this.SetProperty(ref _level, value);
            }
        }

        public Color StrokeColor
        {
            get
            {
                return _strokeColor;
            }
            set
            {
                this.SetProperty(ref _strokeColor, value);
            }
        }

    }
}
