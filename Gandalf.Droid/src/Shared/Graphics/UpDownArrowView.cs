/*
 * Draws a chevron-shaped arrow as two stroked lines that meet at a tip near the horizontal center,
 * and can animate the tip between the top and bottom edges to flip the arrow between pointing up
 * and pointing down. The constructors read the stroke width from styled attributes and build one
 * shared Paint. AnimateUp and AnimateDown set the direction flag and run a ValueAnimator that
 * moves destination from 0 to 1, invalidating the view on each frame. OnDraw turns destination and
 * the flag into the tip's y position.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Animation;

namespace Gandalf.Droid.Shared.Graphics
{
    /// <summary>
    /// This is a simple view with an up and down arrow indicator.
    /// </summary>
    [Android.Runtime.Register("UpDownArrowView")]
    public class UpDownArrowView : View
    {
        private int viewWidth;
        private int viewHeight;
        private Paint _paintSimple;
        private Color _color = Color.Blue;
        private bool _up = true;
        private float _strokeWidth;
        private long _animationDuration = 300;

        public long AnimationDuration
        {
            get
            {
                return _animationDuration;
            }

            set
            {
                _animationDuration = value;
            }
        }

        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                // Updates the existing paint so the next draw uses the new color; this setter does
                // not invalidate the view on its own.
                if (_paintSimple != null)
                {
                    _paintSimple.Color = _color;
                }
            }
        }

        /// <summary>
        /// Progress from 0 to 1 toward the current direction; at 1 the arrow fully points the way
        /// _up says.
        /// </summary>
        private float destination = 0;
        private float yValue = 0;
        private ValueAnimator animation;

        public UpDownArrowView(Context context)
             : base(context)
        {
            Initialize(context, null, 0);
        }

        public UpDownArrowView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize(context, attrs, 0);
        }

        public UpDownArrowView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize(context, attrs, defStyle);

        }

        private void Initialize(Context context, IAttributeSet attrs, int defStyle)
        {
            // Reads the UpDownArrow styleable, taking index 0 as a dimension with a default of 8
            // pixels; the TypedArray must be recycled after use.
            var a = Context.Theme.ObtainStyledAttributes(
                attrs, Resource.Styleable.UpDownArrow, 0, 0);

            _strokeWidth = a.GetDimension(0, 8f);
            a.Recycle();
            SetupPaint();
        }

        private void SetupPaint()
        {
            _paintSimple = new Paint();
            _paintSimple.AntiAlias = true;
            _paintSimple.Dither = true;
            _paintSimple.StrokeWidth = _strokeWidth;
            _paintSimple.SetStyle(Paint.Style.Stroke);
            _paintSimple.Color = _color;
        }

        public void AnimateUp()
        {
            _up = true;
            AnimateArrow();
        }

        public void AnimateDown()
        {
            _up = false;
            AnimateArrow();
        }

        public void SetDirection(bool up)
        {
            _up = up;
            destination = 1;
            Invalidate();
        }

        private void AnimateArrow()
        {
            // Cancelling the previous run keeps two animators from writing destination at the same
            // time.
            if (animation != null)
            {
                animation.Cancel();
            }

            animation = ValueAnimator.OfFloat(new float[] { 0, 1 });
            animation.SetDuration(AnimationDuration);
            animation.Update += (object sender, ValueAnimator.AnimatorUpdateEventArgs e) =>
            {
                ValueAnimator animation = sender as ValueAnimator;
                destination = (float)animation.AnimatedValue;
                Invalidate();
            };

            animation.Start();
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            viewWidth = MeasureSpec.GetSize(widthMeasureSpec);
            viewHeight = MeasureSpec.GetSize(heightMeasureSpec);
            yValue = _strokeWidth / 2.0f;
            SetMeasuredDimension(viewWidth, viewHeight);
        }

        protected override void OnDraw(Canvas canvas)
        {
            float upArrow = _up ? (float)viewHeight - (_strokeWidth / 2) : (_strokeWidth / 2);
            float downArrow = _up ? (_strokeWidth / 2) : viewHeight - (_strokeWidth / 2);
            // Interpolates the tip from the opposite edge to the target edge: with height 100,
            // stroke 8, _up true and destination 0.5, the result is 0.5 * 4 + 0.5 * 96 = 50.
            yValue = destination * downArrow + (1.0f - destination) * upArrow;

            int outerWidth = viewWidth;
            int outerHeight = viewHeight;

            // Each line starts a quarter stroke inside its side edge at mid height and ends a
            // quarter stroke past the center, so the two strokes cross at the tip.
            canvas.DrawLine(_strokeWidth / 4.0f, outerHeight / 2, (outerWidth / 2) + (_strokeWidth / 4), yValue, _paintSimple);
            canvas.DrawLine(outerWidth - (_strokeWidth / 4), outerHeight / 2, (outerWidth / 2) - (_strokeWidth / 4), yValue, _paintSimple);
        }
    }
}
