// Stand-in for Mono.Android (not served): Android.Graphics.Drawables.LayerDrawable, drawables drawn one over another.
namespace Android.Graphics.Drawables
{
    public class LayerDrawable : Drawable
    {
        /// <summary>
        /// Layers get no bounds from this drawable here; Android sets each one to its bounds less
        /// that layer's inset.
        /// </summary>
        private readonly Drawable[] _layers;

        public LayerDrawable(Drawable[] layers)
        {
            _layers = layers;
            _ids = new int[layers.Length];
            _insets = new Rect[layers.Length];
            for (var i = 0; i < layers.Length; i++)
            {
                _insets[i] = new Rect();
            }
        }

        private readonly int[] _ids;
        private readonly Rect[] _insets;

        public int NumberOfLayers => _layers.Length;

        public void SetId(int index, int id) => _ids[index] = id;

        public Drawable FindDrawableByLayerId(int id)
        {
            var index = System.Array.LastIndexOf(_ids, id);
            return index >= 0 ? _layers[index] : null;
        }

        public void SetLayerInset(int index, int l, int t, int r, int b) => _insets[index] = new Rect(l, t, r, b);

        public Rect GetLayerInset(int index) => _insets[index];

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
