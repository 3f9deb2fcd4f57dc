// Stand-in for Mono.Android (not served): Android.Graphics.LinearGradient, colours that change along a line.
namespace Android.Graphics
{
    public class LinearGradient : Shader
    {
        /// <summary>
        /// The end points are dropped here, while Android draws the gradient along them.
        /// </summary>
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
        {
            Colors = colors;
            Positions = positions;
            Tile = tile;
        }

        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
            : this(x0, y0, x1, y1, new int[] { color0, color1 }, null, tile)
        {
        }

        public int[] Colors { get; }

        public float[] Positions { get; }

        public TileMode Tile { get; }
    }
}
