using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Shared.ViewControls.Thumb
{
    /// <summary>
    /// The round thumb of the sliders: a disc in ThumbColor; while Highlighted (held by the
    /// finger) a translucent halo of the same colour is drawn around it, outside its bounds.
    /// </summary>
    [Register("gandalf/droid/shared/viewcontrols/thumb/InteractiveThumb")]
    public class InteractiveThumb : View
    {
        private const float ThumbSizeDp = 30f;
        private const float HaloScale = 1.6f;

        private readonly Paint _paint = new Paint(PaintFlags.AntiAlias);
        private readonly Paint _haloPaint = new Paint(PaintFlags.AntiAlias);
        private bool _highlighted;

        public InteractiveThumb(Context context) : this(context, null)
        {
        }

        public InteractiveThumb(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _paint.SetStyle(Paint.Style.Fill);
            _haloPaint.SetStyle(Paint.Style.Fill);
            ThumbColor = Color.White;
        }

        public Color ThumbColor
        {
            get => _paint.Color;
            set
            {
                _paint.Color = value;
                _haloPaint.Color = new Color(value.R, value.G, value.B, (byte)(value.A / 3));
                Invalidate();
            }
        }

        public bool Highlighted
        {
            get => _highlighted;
            set
            {
                if (_highlighted == value)
                {
                    return;
                }

                _highlighted = value;
                Invalidate();
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Its own size whatever room it is handed: the tinnitus handles measure it with their
            // parent's exact specs and take its width as theirs.
            var size = (int)(ThumbSizeDp * Resources.DisplayMetrics.Density);
            SetMeasuredDimension(size, size);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            var radius = System.Math.Min(Width, Height) / 2f;
            if (_highlighted)
            {
                canvas.DrawCircle(Width / 2f, Height / 2f, radius * HaloScale, _haloPaint);
            }
            canvas.DrawCircle(Width / 2f, Height / 2f, radius, _paint);
        }
    }
}
