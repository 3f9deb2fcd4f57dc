// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.ColorDrawable, a plain colour.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
    public class ColorDrawable : Drawable
    {
        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        /// <summary>
        /// Ignores SetAlpha, which Android applies to the colour.
        /// </summary>
        public override int Opacity => Color.A == 255 ? -1 : Color.A == 0 ? -2 : -3;

        public override void Draw(Canvas canvas) => canvas.DrawColor(Color);
    }
}
