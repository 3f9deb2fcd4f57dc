/*
 * A vertical handle that pins an `InteractiveThumb` to the bottom centre and draws a gradient line
 * from the top down to the thumb's middle. The view takes its width from the thumb and its height
 * from the base measurement. `Highligted` switches the gradient's solid colour and the thumb's
 * highlight together. `PointerId`, `OffsetTouch` and `ThumbID` are plain values stored for
 * callers; nothing in this class reads them.
 */
using System;
using Android.Graphics;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Animation;
using Android.Util;
using Gandalf.Droid.Shared.ViewControls.Thumb;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.FineTuning;

namespace Gandalf.Droid.Shared.ViewControls.TSG
{
    public class TSGNoiseSlider : LinearLayout
    {
        private Color _dimmedColor, _normalColor;
        private Paint linePaint;
        private InteractiveThumb thumb;
        private string _thumbID;

        public TSGNoiseSlider(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        public TSGNoiseSlider(Context context) :
            base(context)
        {
            Initialize();
        }

        public TSGNoiseSlider(Context context, IAttributeSet attrs) :
            base(context, attrs)
        {
            Initialize();
        }

        public TSGNoiseSlider(Context context, IAttributeSet attrs, int defStyleAttr) :
            base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public TSGNoiseSlider(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Starts at -1 until a caller assigns a pointer.
            PointerId = -1;
            // A `LinearLayout` skips its own OnDraw by default; without this line the gradient
            // line would never be drawn.
            SetWillNotDraw(false);
            // The thumb may draw past this view's bounds.
            SetClipChildren(false);

            thumb = new InteractiveThumb(Context);
            var thumbParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Bottom | GravityFlags.CenterHorizontal
            };

            AddView(thumb, thumbParams);

            // The dimmed colour is the element colour at 10% alpha.
            _dimmedColor = SharedThemeManager.DarkTheme.Element
                .WithAlpha(0.1f)
                .ToDroidColor();
            _normalColor = SharedThemeManager.DarkTheme.Element
                .ToDroidColor();

            linePaint = new Paint();
            linePaint.SetStyle(Paint.Style.Stroke);
            linePaint.StrokeWidth = 2 * Context.Resources.DisplayMetrics.Density;
            linePaint.AntiAlias = false;

        }

        public string ThumbID
        {
            get { return _thumbID;}
            set { _thumbID = value; }
        }

        protected override void OnDraw(Canvas canvas)
        {
            var centerX = Width / 2;
            // The shader is rebuilt every draw because `Height` and `_normalColor` can change. It
            // fades from dimmed at the top to solid at 70% of the height and stays solid below
            // that.
            var lineShader = new LinearGradient(
                0, 0, 0, Height,
                new int[] { _dimmedColor, _normalColor },
                new float[] { 0.0f, 0.7f },
                Shader.TileMode.Repeat);
            linePaint.SetShader(lineShader);
            // The line stops at the thumb's vertical centre. Children are drawn after OnDraw, so
            // the thumb covers the line's end.
            canvas.DrawLine(centerX, 0, centerX, Height - (thumb.Height / 2), linePaint);
            base.OnDraw(canvas);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // The thumb is measured against the same specs, and its measured width becomes this
            // view's width while the height keeps the base result.
            thumb.MeasureExactWidthAndHeight(widthMeasureSpec, heightMeasureSpec);
            SetMeasuredDimension(thumb.MeasuredWidthAndState, MeasuredHeightAndState);
        }

        public bool Highligted {
            set
            {
                // Acts only on a real change, so a repeated value causes no redraw.
                if (thumb.Highlighted != value)
                {
                    if (value)
                    {
                        // When highlighted, the gradient's solid end uses the contrast colour.
                        _normalColor = SharedThemeManager.DarkTheme.ElementContrast.ToDroidColor();
                    }
                    else
                    {
                        _normalColor = SharedThemeManager.DarkTheme.Element.ToDroidColor();
                    }

                    thumb.Highlighted = value;
                    // Redraws so the new colour reaches the next shader.
                    Invalidate();
                }
            }
            get { return thumb.Highlighted;}
        }

        public int PointerId { get; set; }

        public float OffsetTouch { get; set; }
    }

}
