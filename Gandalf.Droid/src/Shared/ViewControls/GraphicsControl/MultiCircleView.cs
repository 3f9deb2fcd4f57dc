/*
 * Draws a progress row of circles and can animate the last filled one. ItemCount changes the
 * measured width, so it asks for a new layout as well as a redraw, while CurrentPrecentage and
 * FilledColor only redraw. IsPulsing owns a repeating ValueAnimator whose updates store an alpha
 * in _pulseAlpha and redraw; OnDraw applies that alpha to the dot at FilledCount minus one.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Shared.ViewControls.GraphicsControl
{
    /// <summary>
    /// A row of ItemCount dots; the share CurrentPrecentage gives of them is filled with
    /// FilledColor, the rest are outlined. While pulsing, the last filled dot fades in and out.
    /// </summary>
    [Register("gandalf/droid/shared/viewcontrols/graphicscontrol/MultiCircleView")]
    public class MultiCircleView : View
    {
        private readonly Paint _fillPaint = new Paint(PaintFlags.AntiAlias);
        private readonly Paint _outlinePaint = new Paint(PaintFlags.AntiAlias);
        private ValueAnimator _pulse;
        private float _pulseAlpha = 1f;
        private int _itemCount;
        private int _currentPercentage;
        private bool _isPulsing;

        public MultiCircleView(Context context) : this(context, null)
        {
        }

        public MultiCircleView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _fillPaint.SetStyle(Paint.Style.Fill);
            _outlinePaint.SetStyle(Paint.Style.Stroke);
            // One dp in pixels; OnDraw also subtracts it from the radius so the outline's stroke
            // stays inside its cell.
            _outlinePaint.StrokeWidth = Resources.DisplayMetrics.Density;
            FilledColor = Color.White;
        }

        public int ItemCount
        {
            get => _itemCount;
            set
            {
                _itemCount = value;
                RequestLayout();
                Invalidate();
            }
        }

        /// <summary>
        /// 0 to 100; a negative value fills no dot.
        /// </summary>
        public int CurrentPrecentage
        {
            get => _currentPercentage;
            set
            {
                _currentPercentage = value;
                Invalidate();
            }
        }

        public Color FilledColor
        {
            get => _fillPaint.Color;
            set
            {
                _fillPaint.Color = value;
                _outlinePaint.Color = value;
                Invalidate();
            }
        }

        public bool IsPulsing
        {
            get => _isPulsing;
            set
            {
                // Setting the same value again does nothing, so a second true does not start
                // another animator beside the running one.
                if (_isPulsing == value)
                {
                    return;
                }

                _isPulsing = value;
                if (_isPulsing)
                {
                    // Alpha runs from 1 down to 0.2 over 800 ms and back again, with no end, until
                    // IsPulsing is set to false.
                    _pulse = ValueAnimator.OfFloat(1f, 0.2f);
                    _pulse.SetDuration(800);
                    _pulse.RepeatMode = ValueAnimatorRepeatMode.Reverse;
                    _pulse.RepeatCount = ValueAnimator.Infinite;
                    _pulse.Update += (sender, e) =>
                    {
                        _pulseAlpha = (float)e.Animation.AnimatedValue;
                        Invalidate();
                    };
                    _pulse.Start();
                }
                else
                {
                    // Alpha goes back to 1 so the last filled dot is drawn opaque once pulsing
                    // stops.
                    _pulse?.Cancel();
                    _pulse = null;
                    _pulseAlpha = 1f;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The number of filled dots, rounded up so any charge shows at least one.
        /// </summary>
        public int FilledCount => _currentPercentage < 0 ? 0 : (_currentPercentage * _itemCount + 99) / 100;

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Each dot takes a square cell of the height; the row is as wide as its cells.
            var height = MeasureSpec.GetSize(heightMeasureSpec);
            // A zero height from the spec falls back to 12 dp. At density 2 that is 24 px, and 5
            // dots then ask for 120 px of width, which ResolveSize fits to the width spec.
            if (height == 0)
            {
                height = (int)(12 * Resources.DisplayMetrics.Density);
            }
            SetMeasuredDimension(ResolveSize(height * _itemCount, widthMeasureSpec), height);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // This also keeps the cell width below from dividing by zero.
            if (_itemCount == 0)
            {
                return;
            }

            var cell = (float)Width / _itemCount;
            // Example: a 120 by 24 px view with 5 dots gives 24 px cells and a radius of 12 px
            // minus the stroke width.
            var radius = System.Math.Min(cell, Height) / 2f - _outlinePaint.StrokeWidth;
            // Worked: with 4 dots, 30 percent gives (120 + 99) / 100 = 2, 1 percent gives 1, 100
            // percent gives 4 and 0 gives 0.
            var filled = FilledCount;
            for (var i = 0; i < _itemCount; i++)
            {
                var cx = cell * i + cell / 2f;
                if (i < filled)
                {
                    // Only the last filled dot takes the pulse alpha, which falls from 255 to 51
                    // at 0.2; every other filled dot is drawn at 255.
                    _fillPaint.Alpha = i == filled - 1 && _isPulsing ? (int)(255 * _pulseAlpha) : 255;
                    canvas.DrawCircle(cx, Height / 2f, radius, _fillPaint);
                }
                else
                {
                    canvas.DrawCircle(cx, Height / 2f, radius, _outlinePaint);
                }
            }
        }
    }
}
