/*
 * Draws a square icon view with a stroked circle around its image. Measuring enlarges the view to
 * a square with room for the border, drawing strokes the circle in LineColor, and bindings to the
 * icon view model supply the image and its tint.
 */
using System;
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.Common;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Areas.Personal.ROS.CellViews
{
    public class CircleIcon : ImageBase<CircleIcon, IconViewModel>
    {
        private int _borderWidth;
        private int _width;
        private int _height;
        private int _diameter;
        private readonly Paint CirclePaint = new Paint();

        public CircleIcon(Context context) : base(context)
        {
            Initialize();
        }

        public CircleIcon(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public CircleIcon(Context context, IAttributeSet attrs, int defStyle): base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            SetScaleType(ImageView.ScaleType.Center);

            // The border is 2 dp converted to whole pixels, such as 4 px at density 2; it sets
            // both the stroke width and the padding added in OnMeasure.
            _borderWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 2, Context.Resources.DisplayMetrics);

            CirclePaint.AntiAlias = true;
            CirclePaint.StrokeWidth = _borderWidth;
            CirclePaint.SetStyle(Paint.Style.Stroke);
            CirclePaint.Color = Color.Red;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // Four border widths are added to the larger side, so a 48x40 image with a 4 px border
            // gives a 64 px square.
            _diameter = Math.Max(MeasuredHeight, MeasuredWidth) + _borderWidth * 2 * 2;

            _height = _width = _diameter;

            SetMeasuredDimension(_height, _width);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            // The measured size here is already the square set in OnMeasure, so the centre sits at
            // half the diameter, 32 for 64.
            var cx = Math.Max(MeasuredHeight, MeasuredWidth) / 2;
            var cy = cx;

            // Pulling the radius in by half the stroke keeps the stroke inside the view: 32 - 2 =
            // 30, so the ring spans 28 to 32.
            var radius = _diameter / 2 - (_borderWidth / 2);

            // The colour is reset from LineColor on every draw, replacing the red set in
            // Initialize.
            CirclePaint.Color = LineColor.ToDroidColor(1f);

            canvas.DrawCircle(cx, cy, radius, CirclePaint);
        }    
        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<CircleIcon, IconViewModel> set)
        {
            set.Bind(this).For("ImageSrc").To(vm => vm.IconName).WithConversion(@"DroidAnimateUnselected");
            set.Bind(this).For("Tint").To(vm => vm.CurrentColor);
        }

        public GNColor LineColor { get; set; }
    }
}
