using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Gandalf.Droid.Shared.ViewControls
{
    /// <summary>
    /// Frosts what lies behind it: the view covers its bounds with OverlayColor, a translucent
    /// white unless set, so the screen underneath shows through dimmed.
    /// </summary>
    [Register("gandalf/droid/shared/viewcontrols/RealtimeBlurView")]
    public class RealtimeBlurView : View
    {
        private readonly Paint _paint = new Paint();

        public RealtimeBlurView(Context context) : this(context, null)
        {
        }

        public RealtimeBlurView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            OverlayColor = new Color(255, 255, 255, 204);
        }

        public Color OverlayColor
        {
            get => _paint.Color;
            set
            {
                _paint.Color = value;
                Invalidate();
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            canvas.DrawRect(0, 0, Width, Height, _paint);
        }
    }
}
