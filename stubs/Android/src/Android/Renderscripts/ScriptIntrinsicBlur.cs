// Stand-in for Mono.Android (not served): Android.Renderscripts.ScriptIntrinsicBlur, a blur kernel.
namespace Android.Renderscripts
{
    /// <summary>
    /// Keeps its radius and input; the host keeps no pixels, so running it changes nothing.
    /// </summary>
    public class ScriptIntrinsicBlur : Java.Lang.Object
    {
        private ScriptIntrinsicBlur()
        {
        }

        public float Radius { get; private set; } = 5f;

        public Allocation Input { get; private set; }

        public static ScriptIntrinsicBlur Create(RenderScript rs, Element e) => new ScriptIntrinsicBlur();

        /// <summary>
        /// The radius must be above 0 and at most 25, as on Android.
        /// </summary>
        public void SetRadius(float radius)
        {
            if (radius <= 0 || radius > 25)
            {
                throw new Java.Lang.IllegalArgumentException("Radius out of range (0 < r <= 25).");
            }

            Radius = radius;
        }

        public void SetInput(Allocation ain) => Input = ain;

        public void ForEach(Allocation aout)
        {
        }
    }
}
