// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.RippleDrawable, a touch ripple over a content drawable.
using Android.Content.Res;

namespace Android.Graphics.Drawables
{
    public class RippleDrawable : LayerDrawable
    {
        public RippleDrawable(ColorStateList color, Drawable content, Drawable mask) : base(content == null ? new Drawable[0] : new[] { content })
        {
            Color = color;
            Mask = mask;
        }

        public ColorStateList Color { get; }

        public Drawable Mask { get; }

        public PointF Hotspot { get; private set; }

        public void SetHotspot(float x, float y) => Hotspot = new PointF(x, y);
    }
}
