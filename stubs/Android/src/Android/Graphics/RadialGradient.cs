// Stand-in for Mono.Android (not served): Android.Graphics.RadialGradient, colours that change from a centre outwards.
namespace Android.Graphics
{
    /// <summary>
    /// Nothing is drawn on the host, so the gradient keeps none of its colours.
    /// </summary>
    public class RadialGradient : Shader
    {
        public RadialGradient(float centerX, float centerY, float radius, int[] colors, float[] stops, TileMode tileMode)
        {
        }
    }
}
