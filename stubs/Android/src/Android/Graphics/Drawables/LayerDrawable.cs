// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.LayerDrawable, drawables drawn one over another.
namespace Android.Graphics.Drawables
{
    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] _layers;

        public LayerDrawable(Drawable[] layers)
        {
            _layers = layers;
        }

        public int NumberOfLayers => _layers.Length;

        public Drawable GetDrawable(int index) => _layers[index];

        public override int Opacity => -3;

        public override void Draw(Canvas canvas)
        {
            foreach (var layer in _layers)
            {
                layer?.Draw(canvas);
            }
        }
    }
}
